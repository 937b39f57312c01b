-- The achievement tree, continuing the WITH list of AchList.Cte (hence the leading comma).
-- rootsCondition (PrepareAchHierarchicalCte) binds inh (an ancestor-or-self row of CORAchToAch_Inheritance)
-- and a2a (the link to a listed parent, NULL for none). The callers fill degree (depth below the roots or the
-- parent) and parentId (BranchData). Level: the roots are 1 and their descendants 1 + degree below them;
-- the branch rows count from the parent (its children are 1). Path has the form -a-b-c-, so the link parent-child lies on it as -parent-child-.
,
TreeRoots (AchId) AS
(
    SELECT q.AchId
    FROM ListQuery q
    LEFT JOIN CORAchToAch_Inheritance inh ON inh.[Ach2Id] = q.AchId
                                          AND (inh.[Direction] IN (0, 2) OR inh.[Ach1Id] = inh.[Ach2Id])
    LEFT JOIN CORAchToAch a2a ON a2a.[ChildId] = q.AchId AND a2a.[ParentId] <> q.AchId
                             AND a2a.[ParentId] IN (SELECT lp.AchId FROM ListQuery lp)
    WHERE @rootsCondition
    GROUP BY q.AchId
),
RootsData (AchId, DirectParentId, Level, LinkTypeId) AS
(
    SELECT r.AchId, CAST(NULL AS int), 1, CAST(NULL AS int)
    FROM TreeRoots r
    UNION ALL
    SELECT DISTINCT inh.[Ach2Id], a2a.[ParentId], inh.[Degree] + 1, a2a.[LinkTypeId]
    FROM TreeRoots r
    JOIN CORAchToAch_Inheritance inh ON inh.[Ach1Id] = r.AchId AND inh.[Direction] = 2 AND inh.[Degree] <= @degree
    JOIN CORAchToAch a2a ON a2a.[ChildId] = inh.[Ach2Id]
                        AND CHARINDEX(CONCAT('-', a2a.[ParentId], '-', inh.[Ach2Id], '-'), inh.[Path]) > 0
),
BranchData (AchId, DirectParentId, Level, LinkTypeId) AS
(
    SELECT DISTINCT inh.[Ach2Id], a2a.[ParentId], inh.[Degree], a2a.[LinkTypeId]
    FROM CORAchToAch_Inheritance inh
    JOIN CORAchToAch a2a ON a2a.[ChildId] = inh.[Ach2Id]
                        AND CHARINDEX(CONCAT('-', a2a.[ParentId], '-', inh.[Ach2Id], '-'), inh.[Path]) > 0
    WHERE inh.[Ach1Id] = @parentId AND inh.[Direction] = 2 AND inh.[Degree] <= @degree
)

-- The individual tree by the manager links (CORIndToInd, RoleId 5: ParentId manages ChildId), continuing the
-- WITH list of IndList.Cte (hence the leading comma). The callers fill degree (depth below the roots or the
-- parent) and parentId (BranchData). Level: the roots are 1 and their reports 1 + degree below them;
-- the branch rows count from the parent (its reports are 1). Path has the form -a-b-c-, so the link manager-report lies on it as -manager-report-.
,
IndTreeRoots (IndId) AS
(
    SELECT fl.IndId
    FROM FilteredList fl
    WHERE fl.ManagerRank = 1
      AND NOT EXISTS (SELECT 1
                      FROM CORIndToInd m
                      JOIN FilteredList pf ON pf.IndId = m.[ParentId] AND pf.ManagerRank = 1
                      WHERE m.[ChildId] = fl.IndId AND m.[RoleId] = 5 AND m.[ParentId] <> fl.IndId)
),
RootsData (IndId, DirectParentId, Level) AS
(
    SELECT r.IndId, CAST(NULL AS int), 1
    FROM IndTreeRoots r
    UNION ALL
    SELECT DISTINCT inh.[Ind2Id], m.[ParentId], inh.[Degree] + 1
    FROM IndTreeRoots r
    JOIN CORIndToInd_Inheritance inh ON inh.[Ind1Id] = r.IndId AND inh.[Direction] = 2 AND inh.[Degree] <= @degree
    JOIN CORIndToInd m ON m.[ChildId] = inh.[Ind2Id] AND m.[RoleId] = 5
                      AND CHARINDEX(CONCAT('-', m.[ParentId], '-', inh.[Ind2Id], '-'), inh.[Path]) > 0
),
BranchData (IndId, DirectParentId, Level) AS
(
    SELECT DISTINCT inh.[Ind2Id], m.[ParentId], inh.[Degree]
    FROM CORIndToInd_Inheritance inh
    JOIN CORIndToInd m ON m.[ChildId] = inh.[Ind2Id] AND m.[RoleId] = 5
                      AND CHARINDEX(CONCAT('-', m.[ParentId], '-', inh.[Ind2Id], '-'), inh.[Path]) > 0
    WHERE inh.[Ind1Id] = @parentId AND inh.[Direction] = 2 AND inh.[Degree] <= @degree
)

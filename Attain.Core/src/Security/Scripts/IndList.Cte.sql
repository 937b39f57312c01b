-- Individual security and filter: the leading WITH list of one statement (callers append the SELECT).
-- Placeholders filled by SecurityUtilityService.PrepareIndListBaseQuery: the current individual id,
-- accessType (Admin or Regular) and conditions (scope: i = CORInd, i2i = the access route with IndId,
-- IndDirection, IndDegree). Directions (CORIndToInd_Inheritance, Ind1Id = current individual): 0 self or peer,
-- 1 above, 2 below, 3 related only (shares an achievement with the current individual).
WITH
IndToIndRelated (IndId, IndDirection, IndDegree) AS
(
    SELECT inh.[Ind2Id], CASE WHEN inh.[Ind2Id] = inh.[Ind1Id] THEN 0 ELSE inh.[Direction] END, inh.[Degree]
    FROM CORIndToInd_Inheritance inh
    WHERE inh.[Ind1Id] = @indId
    UNION ALL
    SELECT cur.[Id], 0, 0
    FROM CORInd cur
    WHERE cur.[Id] = @indId
    UNION ALL
    SELECT acc.[Ind2Id], 0, acc.[Degree]
    FROM CORIndToInd_Access acc
    WHERE acc.[Ind1Id] = @indId AND acc.[Ind2Id] <> @indId
    UNION ALL
    SELECT DISTINCT other.[IndId], 3, 1
    FROM CORAchToInd mine
    JOIN CORAchToInd other ON other.[AchId] = mine.[AchId] AND other.[IndId] <> mine.[IndId]
    WHERE mine.[IndId] = @indId
),
-- every route by which the account may see an individual (an administrator sees all)
IndAccess (IndId, IndDirection, IndDegree) AS
(
    SELECT ind.[Id], CAST(NULL AS int), CAST(NULL AS int)
    FROM CORInd ind
    WHERE '@accessType' = 'Admin'
    UNION ALL
    SELECT r.IndId, r.IndDirection, r.IndDegree
    FROM IndToIndRelated r
    WHERE '@accessType' <> 'Admin'
),
-- the routes that pass the filter
IndToIndHierarchyFiltered (IndId, IndDirection, IndDegree) AS
(
    SELECT i.[Id], i2i.IndDirection, i2i.IndDegree
    FROM CORInd i
    JOIN IndAccess i2i ON i2i.IndId = i.[Id]
    @conditions
),
-- the closest route per individual (self and peers, then reports, superiors, related only)
IndBest (IndId, IndDirection, IndDegree, RouteRank) AS
(
    SELECT f.IndId, f.IndDirection, f.IndDegree,
           ROW_NUMBER() OVER (PARTITION BY f.IndId
                              ORDER BY CASE f.IndDirection WHEN 0 THEN 0 WHEN 2 THEN 1 WHEN 1 THEN 2 WHEN 3 THEN 3 ELSE 4 END,
                                       COALESCE(f.IndDegree, 0))
    FROM IndToIndHierarchyFiltered f
),
-- one row per individual and manager (CORIndToInd, RoleId 5); ManagerRank = 1 on one row per individual
FilteredList (IndId, ManagerRank, ManagerId, IndDirection, IndDegree) AS
(
    SELECT b.IndId,
           ROW_NUMBER() OVER (PARTITION BY b.IndId ORDER BY CASE WHEN m.[ParentId] IS NULL THEN 1 ELSE 0 END, m.[Id]),
           m.[ParentId], b.IndDirection, b.IndDegree
    FROM IndBest b
    LEFT JOIN CORIndToInd m ON m.[ChildId] = b.IndId AND m.[RoleId] = 5 AND m.[ParentId] <> b.IndId
    WHERE b.RouteRank = 1
)

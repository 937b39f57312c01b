-- Achievement security and filter: the leading WITH list of one statement (callers append the SELECT).
-- Placeholders filled by SecurityUtilityService.PrepareAchListBaseQuery: the current individual id,
-- accessType (Admin or Regular), queryType (Regular or Home2Degrees), joins and conditions (scope: a = CORAch,
-- i2i = the access route with IndDirection/IndDegree), ownersConditions (scope: i = owner CORInd, s = its REFStatus),
-- a2aJoins and a2aConditions (empty in this version).
-- Directions (CORIndToInd_Inheritance, Ind1Id = current individual): 0 self or peer, 1 above, 2 below, 3 related only.
WITH
-- individuals related to the current individual: the flattened hierarchy (its self row counts as self whatever
-- direction it was stored with), the individual itself and peer views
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
),
-- achievements linked to a related individual: self, peers and reports always, others as SECAchByIndHierarchy
-- or SECAchByType (per achievement type) allow for the direction up to the degree
IndHierarchyAccess (AchId, IndId, IndDirection, IndDegree) AS
(
    SELECT a2i.[AchId], r.IndId, r.IndDirection, r.IndDegree
    FROM IndToIndRelated r
    JOIN CORAchToInd a2i ON a2i.[IndId] = r.IndId
    JOIN CORAch ach ON ach.[Id] = a2i.[AchId]
    WHERE r.IndDirection IN (0, 2)
       OR EXISTS (SELECT 1 FROM SECAchByIndHierarchy sih
                  WHERE sih.[IndDirection] = r.IndDirection AND sih.[IndDegree] >= r.IndDegree)
       OR EXISTS (SELECT 1 FROM SECAchByType sat
                  WHERE sat.[TypeId] = ach.[TypeId] AND sat.[IndDirection] = r.IndDirection AND sat.[IndDegree] >= r.IndDegree)
),
-- achievements linked above or below an achievement reached through the individuals, as SECAchByAchHierarchy allows
AchHierarchyAccess (AchId, IndDirection, AchDirection, AchDegree) AS
(
    SELECT a2a.[Ach2Id], h.IndDirection, a2a.[Direction], a2a.[Degree]
    FROM IndHierarchyAccess h
    JOIN CORAchToAch_Inheritance a2a ON a2a.[Ach1Id] = h.AchId AND a2a.[Direction] IN (1, 2) AND a2a.[Degree] > 0
    JOIN SECAchByAchHierarchy sah ON sah.[IndDirection] = h.IndDirection AND sah.[AchDirection] = a2a.[Direction]
                                 AND sah.[AchDegree] >= a2a.[Degree]
),
-- every route by which the account may see an achievement (an administrator sees all)
AchAccess (AchId, IndDirection, IndDegree) AS
(
    SELECT ach.[Id], CAST(NULL AS int), CAST(NULL AS int)
    FROM CORAch ach
    WHERE '@accessType' = 'Admin'
    UNION ALL
    SELECT h.AchId, h.IndDirection, h.IndDegree
    FROM IndHierarchyAccess h
    WHERE '@accessType' <> 'Admin'
    UNION ALL
    SELECT ah.AchId, 3, ah.AchDegree
    FROM AchHierarchyAccess ah
    WHERE '@accessType' <> 'Admin'
),
-- the routes that pass the filter; Home2Degrees: the latest work within two degrees, without the list filters
AchScoped (AchId, IndDirection, IndDegree) AS
(
    SELECT a.[Id], i2i.IndDirection, i2i.IndDegree
    FROM CORAch a
    JOIN AchAccess i2i ON i2i.AchId = a.[Id]
    @joins
    @conditions
    AND '@queryType' <> 'Home2Degrees'
    UNION ALL
    SELECT a.[Id], i2i.IndDirection, i2i.IndDegree
    FROM CORAch a
    JOIN AchAccess i2i ON i2i.AchId = a.[Id]
    JOIN REFStatus hs ON hs.[Id] = a.[StatusId]
    WHERE '@queryType' = 'Home2Degrees'
      AND hs.[InternalRef] <> '8'
      AND COALESCE(i2i.IndDegree, 0) <= 2
      AND ( a.[WorkspaceId] IS NULL OR EXISTS (SELECT 1 FROM CORWorkspace w WHERE w.Id = a.[WorkspaceId] AND w.Production = 1) )
),
-- the closest route per achievement (self and peers, then reports, superiors, related only)
AchScopedRanked (AchId, IndDirection, IndDegree, RouteRank, RouteCount) AS
(
    SELECT sc.AchId, sc.IndDirection, sc.IndDegree,
           ROW_NUMBER() OVER (PARTITION BY sc.AchId
                              ORDER BY CASE sc.IndDirection WHEN 0 THEN 0 WHEN 2 THEN 1 WHEN 1 THEN 2 WHEN 3 THEN 3 ELSE 4 END,
                                       COALESCE(sc.IndDegree, 0)),
           COUNT(*) OVER (PARTITION BY sc.AchId)
    FROM AchScoped sc
),
AchBest (AchId, IndDirection, IndDegree, RangePointsCount) AS
(
    SELECT r.AchId, r.IndDirection, r.IndDegree, r.RouteCount
    FROM AchScopedRanked r
    WHERE r.RouteRank = 1
),
-- one row per achievement and owner that passes the owners filter; IndRank = 1 on one row per achievement.
-- The counts of the secondary filters (SecurityUtilityService.DynamicSecondaryFilters) read ManagerRank (= IndRank),
-- OwnId (= OwnerId) and the achievement's measures: NoStartDate/NoEndDate (1 without the date), AchStatusId and
-- AchEndDt (its status and end date), LinkCount/UpCount (its links below/above), ProjectFilter (0: no project scope
-- in this version), CollStatusId (the status of its indicators, the lowest), MetPercentCount/MetPastCount/
-- MetFutureCount (its indicators: all, due before now, due from now), DelCount (1 with a deliverable text),
-- ApprovalCount (1 while its approval is pending), FirstApprovalAttempt (1 before its first approval),
-- PriorityFilter (the bit of its priority, P1 = 0) and TypPortFilter (the bit of its type's mask)
FilteredList (AchId, IndRank, OwnerId, IndDirection, IndDegree, RangePointsCount, ManagerRank, OwnId,
              NoStartDate, NoEndDate, AchStatusId, AchEndDt, LinkCount, UpCount, ProjectFilter, CollStatusId,
              MetPercentCount, MetPastCount, MetFutureCount, DelCount, ApprovalCount, FirstApprovalAttempt,
              PriorityFilter, TypPortFilter) AS
(
    SELECT b.AchId,
           ROW_NUMBER() OVER (PARTITION BY b.AchId ORDER BY CASE WHEN i.[Id] IS NULL THEN 1 ELSE 0 END, own.[Id]),
           i.[Id], b.IndDirection, b.IndDegree, b.RangePointsCount,
           ROW_NUMBER() OVER (PARTITION BY b.AchId ORDER BY CASE WHEN i.[Id] IS NULL THEN 1 ELSE 0 END, own.[Id]),
           i.[Id],
           CASE WHEN fa.[StartDate] IS NULL THEN 1 ELSE 0 END,
           CASE WHEN fa.[EndDate] IS NULL THEN 1 ELSE 0 END,
           fa.[StatusId], fa.[EndDate],
           (SELECT COUNT(*) FROM CORAchToAch dn WHERE dn.[ParentId] = fa.[Id]),
           (SELECT COUNT(*) FROM CORAchToAch up WHERE up.[ChildId] = fa.[Id]),
           0,
           (SELECT MIN(ind.[StatusId]) FROM CORAchToAchIndicator a2ind JOIN AchIndicator ind ON ind.[Id] = a2ind.[IndicatorId]
            WHERE a2ind.[AchId] = fa.[Id]),
           (SELECT COUNT(*) FROM CORAchToAchIndicator a2ind WHERE a2ind.[AchId] = fa.[Id]),
           (SELECT COUNT(*) FROM CORAchToAchIndicator a2ind JOIN AchIndicator ind ON ind.[Id] = a2ind.[IndicatorId]
            WHERE a2ind.[AchId] = fa.[Id] AND ind.[DueDate] < GETUTCDATE()),
           (SELECT COUNT(*) FROM CORAchToAchIndicator a2ind JOIN AchIndicator ind ON ind.[Id] = a2ind.[IndicatorId]
            WHERE a2ind.[AchId] = fa.[Id] AND ind.[DueDate] >= GETUTCDATE()),
           CASE WHEN fa.[Description] IS NULL OR TRIM(fa.[Description]) = '' THEN 0 ELSE 1 END,
           CASE WHEN fa.[Agree] = 0 AND fa.[HideApproval] = 0 THEN 1 ELSE 0 END,
           CASE WHEN fa.[AgreeCount] = 0 THEN 1 ELSE 0 END,
           CASE WHEN fa.[Priority] > 0 THEN fa.[Priority] - 1 END,
           CASE ft.[Mask] WHEN 1 THEN 0 WHEN 2 THEN 1 WHEN 4 THEN 2 WHEN 8 THEN 3 WHEN 16 THEN 4 WHEN 32 THEN 5
                          WHEN 64 THEN 6 WHEN 128 THEN 7 WHEN 256 THEN 8 WHEN 512 THEN 9 WHEN 1024 THEN 10 WHEN 2048 THEN 11 END
    FROM AchBest b
    JOIN CORAch fa ON fa.[Id] = b.AchId
    JOIN REFType ft ON ft.[Id] = fa.[TypeId]
    LEFT JOIN CORAchToInd own ON own.[AchId] = b.AchId AND own.[RoleId] = 3
    LEFT JOIN CORInd i ON i.[Id] = own.[IndId]
    LEFT JOIN REFStatus s ON s.[Id] = i.[StatusId]
    @ownersConditions
),
ListQuery (AchId) AS
(
    SELECT fl.AchId
    FROM FilteredList fl
    WHERE fl.IndRank = 1
)

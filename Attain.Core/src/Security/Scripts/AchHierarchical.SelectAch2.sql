-- The achievement tree rows for the matrix (SqlAchGraphicalItemDto), appended to AchList.Cte and
-- AchHierarchical.Cte. SourceName is RootsData or BranchData; order is a whole ORDER BY clause; skip, take,
-- the current individual id and extraColumns are filled by the callers. Secured: the account may see the
-- achievement (otherwise it is a placeholder in the tree, without title: restricted = !Secured in the services);
-- Filtered: it is in the filtered list; HasAnyFilteredChildren: an achievement below it is.
SELECT
    a.[Id],
    CASE WHEN acs.AchId IS NULL THEN NULL ELSE a.[Title] END AS Title,
    CASE WHEN acs.AchId IS NULL THEN NULL ELSE a.[Description] END AS Description,
    a.[StartDate],
    a.[EndDate],
    a.[Complete],
    a.[Priority],
    a.[StatusId],
    s.[Color] AS StatusColor,
    s.[Title] AS StatusTitle,
    s.[Open] AS StatusOpen,
    s.[ReqAgreeNote] AS StatusReqApproveNote,
    s.[Order] AS StatusOrder,
    a.[TypeId],
    t.[Title] AS TypeTitle,
    t.[ReqAgreeNote] AS TypeReqApproveNote,
    (SELECT COUNT(*) FROM CORAchToInd oc WHERE oc.[AchId] = a.[Id] AND oc.[RoleId] = 3) AS OwnerCount,
    o.[Id] AS OwnerId,
    CASE WHEN o.[Id] IS NULL THEN NULL ELSE CONCAT(COALESCE(o.[PreferredName], o.[FirstName]), ' ', o.[LastName]) END AS OwnerTitle,
    o.[LastName] AS OwnerLastName,
    o.[PreferredName] AS OwnerPreferredName,
    o.[FirstName] AS OwnerFirstName,
    os.[Open] AS OwnerActive,
    os.[Color] AS OwnerStatusColor,
    oacc.[Active] AS OwnerAccountActive,
    CASE WHEN o.[Id] = @indId THEN 0 ELSE orel.Degree END AS OwnerDegree,
    CASE WHEN o.[Id] = @indId THEN 0 ELSE orel.Direction END AS OwnerDirection,
    CASE WHEN o.[Id] = @indId OR orel.Direction = 0 THEN 1 ELSE 0 END AS IsOwner,
    CASE WHEN o.[Id] <> @indId AND orel.Direction = 2 THEN 1 ELSE 0 END AS IsManagerOfOwner,
    COALESCE(fl.RangePointsCount, 0) AS RangePointsCount,
    a.[Agree] AS Approved,
    a.[Approve],
    a.[PendingAgreeCount] AS PendingApprovalCount,
    a.[AgreeCount] AS ApprovedCount,
    a.[HideApproval],
    a.[Confirm],
    (SELECT COUNT(*) FROM CORAchToAchIndicator a2ind
        JOIN AchIndicator ind ON ind.[Id] = a2ind.[IndicatorId]
        JOIN REFStatus indst ON indst.[Id] = ind.[StatusId]
        WHERE a2ind.[AchId] = a.[Id] AND indst.[InternalRef] = '16' AND ind.[DueDate] < GETUTCDATE()) AS OverdueIndicatorsCount,
    a.[ModifiedAt],
    a.[SuggestionCount],
    CAST(CASE WHEN EXISTS (SELECT 1 FROM CORAchToAchIndicator a2ind
        JOIN AchIndicator ind ON ind.[Id] = a2ind.[IndicatorId]
        JOIN REFStatus indst ON indst.[Id] = ind.[StatusId]
        WHERE a2ind.[AchId] = a.[Id] AND indst.[InternalRef] = '16' AND ind.[DueDate] >= GETUTCDATE()) THEN 0 ELSE 1 END AS bit) AS NoFutureExpectedIndicators,
    CAST(CASE WHEN a.[Level] <> 1 AND NOT EXISTS (SELECT 1 FROM CORAchToAch up WHERE up.[ChildId] = a.[Id]) THEN 1 ELSE 0 END AS bit) AS NoAchLinkedAbove,
    CAST(CASE WHEN NOT EXISTS (SELECT 1 FROM CORAchToAch dn WHERE dn.[ParentId] = a.[Id]) THEN 1 ELSE 0 END AS bit) AS NoAchLinkedBelow,
    CAST(CASE WHEN a.[Description] IS NULL OR TRIM(a.[Description]) = '' THEN 0 ELSE 1 END AS bit) AS HasDeliverable,
    a.[ReviewStatusId],
    rs.[Color] AS ReviewStatusColor,
    rs.[Title] AS ReviewStatusTitle,
    rs.[Open] AS ReviewStatusOpen,
    d.DirectParentId,
    d.Level,
    (SELECT COUNT(*) FROM CORAchToAch la WHERE la.[ChildId] = a.[Id]) AS LinkedAboveCount,
    CAST(CASE WHEN acs.AchId IS NULL THEN 0 ELSE 1 END AS bit) AS Secured,
    CAST(CASE WHEN fl.AchId IS NULL THEN 0 ELSE 1 END AS bit) AS Filtered,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM CORAchToAch_Inheritance dsc JOIN ListQuery lq ON lq.AchId = dsc.[Ach2Id]
                           WHERE dsc.[Ach1Id] = a.[Id] AND dsc.[Direction] = 2 AND dsc.[Degree] > 0)
              THEN 1 ELSE 0 END AS bit) AS HasAnyFilteredChildren,
    'ach' AS Type,
    d.LinkTypeId @extraColumns
FROM @SourceName d
JOIN CORAch a ON a.[Id] = d.AchId
LEFT JOIN FilteredList fl ON fl.AchId = a.[Id] AND fl.IndRank = 1
LEFT JOIN (SELECT DISTINCT aa.AchId FROM AchAccess aa) acs ON acs.AchId = a.[Id]
JOIN REFStatus s ON s.[Id] = a.[StatusId]
JOIN REFType t ON t.[Id] = a.[TypeId]
LEFT JOIN REFStatus rs ON rs.[Id] = a.[ReviewStatusId]
LEFT JOIN CORInd o ON o.[Id] = COALESCE(fl.OwnerId, (SELECT MIN(fo.[IndId]) FROM CORAchToInd fo WHERE fo.[AchId] = a.[Id] AND fo.[RoleId] = 3))
LEFT JOIN REFStatus os ON os.[Id] = o.[StatusId]
LEFT JOIN CORAccount oacc ON oacc.[Id] = (SELECT MIN(x.[Id]) FROM CORAccount x WHERE x.[IndId] = o.[Id])
LEFT JOIN (SELECT r.[Ind2Id] AS IndId, MIN(r.[Direction]) AS Direction, MIN(r.[Degree]) AS Degree
           FROM CORIndToInd_Inheritance r
           WHERE r.[Ind1Id] = @indId AND r.[Ind2Id] <> r.[Ind1Id]
           GROUP BY r.[Ind2Id]) orel ON orel.IndId = o.[Id]
@order
OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY

-- The owners of the achievements in the tree (SqlIndGraphicalItemDto), shown below each achievement the account
-- may see; appended to AchList.Cte and AchHierarchical.Cte like SelectAch1 (order binds a = CORAch).
SELECT
    'ind' AS Type,
    i.[Id],
    a.[Id] AS DirectParentId,
    d.Level + 1 AS Level,
    CAST(1 AS bit) AS Secured,
    CAST(CASE WHEN fl.AchId IS NULL THEN 0 ELSE 1 END AS bit) AS Filtered,
    CONCAT(COALESCE(i.[PreferredName], i.[FirstName]), ' ', i.[LastName]) AS Title,
    CAST(NULL AS datetime2) AS EndDate,
    CAST(NULL AS int) AS Complete,
    CAST(NULL AS int) AS Priority,
    i.[StatusId],
    ist.[Color] AS StatusColor,
    ist.[Title] AS StatusTitle,
    ist.[Open] AS StatusOpen,
    i.[Id] AS OwnerId,
    CONCAT(COALESCE(i.[PreferredName], i.[FirstName]), ' ', i.[LastName]) AS OwnerTitle,
    ist.[Open] AS OwnerActive
FROM @SourceName d
JOIN CORAch a ON a.[Id] = d.AchId
JOIN (SELECT DISTINCT aa.AchId FROM AchAccess aa) acs ON acs.AchId = a.[Id]
LEFT JOIN FilteredList fl ON fl.AchId = a.[Id] AND fl.IndRank = 1
JOIN CORAchToInd a2i ON a2i.[AchId] = a.[Id] AND a2i.[RoleId] = 3
JOIN CORInd i ON i.[Id] = a2i.[IndId]
JOIN REFStatus ist ON ist.[Id] = i.[StatusId]
@order
OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY

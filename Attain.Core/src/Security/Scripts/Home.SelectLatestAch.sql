-- The latest changed achievements around the current individual (SqlLatestAchItemDto), appended to AchList.Cte
-- built with the query type Home2Degrees: the ten last modified, each with its first owner.
SELECT
    a.[Id],
    a.[Title],
    a.[StatusId],
    s.[Color] AS StatusColor,
    s.[Title] AS StatusTitle,
    s.[Open] AS StatusOpen,
    a.[TypeId],
    t.[Title] AS TypeTitle,
    a.[ModifiedAt],
    o.[Id] AS OwnerId,
    CASE WHEN o.[Id] IS NULL THEN NULL ELSE CONCAT(COALESCE(o.[PreferredName], o.[FirstName]), ' ', o.[LastName]) END AS OwnerTitle,
    o.[LastName] AS OwnerLastName,
    os.[Open] AS OwnerActive,
    os.[Color] AS OwnerStatusColor,
    (SELECT COUNT(*) FROM CORAchToInd oc WHERE oc.[AchId] = a.[Id] AND oc.[RoleId] = 3) AS OwnerCount
FROM FilteredList fl
JOIN CORAch a ON a.[Id] = fl.AchId
JOIN REFStatus s ON s.[Id] = a.[StatusId]
JOIN REFType t ON t.[Id] = a.[TypeId]
LEFT JOIN CORInd o ON o.[Id] = fl.OwnerId
LEFT JOIN REFStatus os ON os.[Id] = o.[StatusId]
WHERE fl.IndRank = 1
ORDER BY a.[ModifiedAt] DESC, a.[Id] DESC
OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY

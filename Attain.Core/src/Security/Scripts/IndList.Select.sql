-- The individual list page (SqlIndItemDto), appended to IndList.Cte. Placeholders filled by SelectInd:
-- skip, take and order (a bare ORDER BY list over i = CORInd and the Manager name aliases).
SELECT
    i.[Id],
    CONCAT(COALESCE(i.[PreferredName], i.[FirstName]), ' ', i.[LastName]) AS Title,
    i.[StatusId],
    s.[Color] AS StatusColor,
    s.[Title] AS StatusTitle,
    s.[Open] AS StatusOpen,
    i.[TypeId],
    t.[Title] AS TypeTitle,
    acc.[Active] AS AccountActive,
    acc.[Id] AS AccountId,
    m.[Id] AS ManagerId,
    CASE WHEN m.[Id] IS NULL THEN NULL ELSE CONCAT(COALESCE(m.[PreferredName], m.[FirstName]), ' ', m.[LastName]) END AS ManagerTitle,
    m.[LastName] AS ManagerLastName,
    m.[PreferredName] AS ManagerPreferredName,
    m.[FirstName] AS ManagerFirstName,
    (SELECT COUNT(*) FROM CORIndToInd mc WHERE mc.[ChildId] = i.[Id] AND mc.[RoleId] = 5 AND mc.[ParentId] <> i.[Id]) AS ManagerCount,
    i.[ModifiedAt]
FROM FilteredList fl
JOIN CORInd i ON i.[Id] = fl.IndId
JOIN REFStatus s ON s.[Id] = i.[StatusId]
JOIN REFType t ON t.[Id] = i.[TypeId]
LEFT JOIN CORInd m ON m.[Id] = fl.ManagerId
LEFT JOIN CORAccount acc ON acc.[Id] = (SELECT MIN(x.[Id]) FROM CORAccount x WHERE x.[IndId] = i.[Id])
WHERE fl.ManagerRank = 1
ORDER BY @order
OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY

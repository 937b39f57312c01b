-- The individual tree rows (SqlIndNestedItemDto), appended to IndList.Cte and IndHierarchical.Cte.
-- SourceName is RootsData or BranchData; order is a whole ORDER BY clause; skip, take and extraColumns are
-- filled by the callers. Secured: the account may see the individual (otherwise a placeholder without name);
-- Filtered: the individual is in the filtered list; HasAnyFilteredChildren: one of the reports below is.
SELECT
    i.[Id],
    CASE WHEN acs.IndId IS NULL THEN NULL ELSE CONCAT(COALESCE(i.[PreferredName], i.[FirstName]), ' ', i.[LastName]) END AS Title,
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
    i.[ModifiedAt],
    d.DirectParentId,
    d.Level,
    CAST(CASE WHEN acs.IndId IS NULL THEN 0 ELSE 1 END AS bit) AS Secured,
    CAST(CASE WHEN fl.IndId IS NULL THEN 0 ELSE 1 END AS bit) AS Filtered,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM CORIndToInd_Inheritance dsc
                           JOIN FilteredList lq ON lq.IndId = dsc.[Ind2Id] AND lq.ManagerRank = 1
                           WHERE dsc.[Ind1Id] = i.[Id] AND dsc.[Direction] = 2 AND dsc.[Degree] > 0)
              THEN 1 ELSE 0 END AS bit) AS HasAnyFilteredChildren @extraColumns
FROM @SourceName d
JOIN CORInd i ON i.[Id] = d.IndId
JOIN REFStatus s ON s.[Id] = i.[StatusId]
JOIN REFType t ON t.[Id] = i.[TypeId]
LEFT JOIN FilteredList fl ON fl.IndId = i.[Id] AND fl.ManagerRank = 1
LEFT JOIN (SELECT DISTINCT ia.IndId FROM IndAccess ia) acs ON acs.IndId = i.[Id]
LEFT JOIN CORInd m ON m.[Id] = COALESCE(d.DirectParentId, fl.ManagerId)
LEFT JOIN CORAccount acc ON acc.[Id] = (SELECT MIN(x.[Id]) FROM CORAccount x WHERE x.[IndId] = i.[Id])
@order
OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY

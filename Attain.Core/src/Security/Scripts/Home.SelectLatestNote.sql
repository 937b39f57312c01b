-- The latest notes on the achievements around the current individual (SqlLatestAchNoteItemDto), appended to
-- AchList.Cte built with the query type Home2Degrees: the ten last modified notes, each with one of its
-- achievements (the last modified one) and that achievement's first owner.
SELECT
    x.NoteId, x.NoteTitle, x.NoteDescription, x.NoteModifiedAt, x.NoteModifiedBy, x.NoteProxyId,
    x.Id, x.Title, x.StatusId, x.StatusColor, x.StatusTitle, x.StatusOpen, x.TypeId, x.TypeTitle, x.ModifiedAt,
    x.OwnerId, x.OwnerTitle, x.OwnerLastName, x.OwnerActive, x.OwnerStatusColor
FROM
(
    SELECT
        n.[Id] AS NoteId,
        n.[Title] AS NoteTitle,
        n.[Description] AS NoteDescription,
        n.[ModifiedAt] AS NoteModifiedAt,
        n.[ModifiedBy] AS NoteModifiedBy,
        n.[ProxyId] AS NoteProxyId,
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
        ROW_NUMBER() OVER (PARTITION BY n.[Id] ORDER BY a.[ModifiedAt] DESC, a.[Id] DESC) AS NoteRank
    FROM FilteredList fl
    JOIN CORAch a ON a.[Id] = fl.AchId
    JOIN CORAchToNote a2n ON a2n.[AchId] = a.[Id]
    JOIN CORNote n ON n.[Id] = a2n.[NoteId]
    JOIN REFStatus s ON s.[Id] = a.[StatusId]
    JOIN REFType t ON t.[Id] = a.[TypeId]
    LEFT JOIN CORInd o ON o.[Id] = fl.OwnerId
    LEFT JOIN REFStatus os ON os.[Id] = o.[StatusId]
    WHERE fl.IndRank = 1
) x
WHERE x.NoteRank = 1
ORDER BY x.NoteModifiedAt DESC, x.NoteId DESC
OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY

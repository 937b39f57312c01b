-- The notes of the listed achievements (SqlNoteItemDto), appended to AchList.Cte. Placeholders filled by
-- SelectNot: skip, take, order (a bare ORDER BY list over n = CORNote) and keywordsConditions (AND ... or empty).
SELECT
    n.[Id],
    n.[Title],
    n.[Description],
    COALESCE(n.[TypeId], 0) AS TypeId,
    t.[Title] AS TypeTitle,
    n.[ModifiedAt],
    n.[ModifiedBy],
    n.[ProxyId]
FROM CORNote n
LEFT JOIN REFType t ON t.[Id] = n.[TypeId]
WHERE n.[Id] IN
(
    SELECT a2n.[NoteId]
    FROM ListQuery q
    JOIN CORAchToNote a2n ON a2n.[AchId] = q.AchId
)
@keywordsConditions
ORDER BY @order
OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY

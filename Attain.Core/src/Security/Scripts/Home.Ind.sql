-- Home counters of the listed individuals (SqlIndSumDto, one row), appended to IndList.Cte.
-- Active: in an open status; ActiveNoOpenAchievements: active and owner of no open achievement;
-- SupportTickets: open support tickets raised by the accounts of the listed individuals.
-- The flags are worked out per individual first (an aggregate may not hold a subquery).
SELECT
    CAST(NULL AS int) AS Id,
    COALESCE(SUM(x.IsActive), 0) AS Active,
    COALESCE(SUM(x.IsActive * (1 - x.HasOpenAchievements)), 0) AS ActiveNoOpenAchievements,
    COALESCE(SUM(x.OpenTickets), 0) AS SupportTickets
FROM
(
    SELECT
        CASE WHEN s.[Open] = 1 THEN 1 ELSE 0 END AS IsActive,
        CASE WHEN EXISTS (SELECT 1 FROM CORAchToInd own
                JOIN CORAch oa ON oa.[Id] = own.[AchId]
                JOIN REFStatus oas ON oas.[Id] = oa.[StatusId]
                WHERE own.[IndId] = i.[Id] AND own.[RoleId] = 3 AND oas.[Open] = 1)
            THEN 1 ELSE 0 END AS HasOpenAchievements,
        (SELECT COUNT(*) FROM CORSupport sup
            JOIN CORAccount sacc ON sacc.[Id] = sup.[AccountId]
            JOIN REFStatus sups ON sups.[Id] = sup.[StatusId]
            WHERE sacc.[IndId] = i.[Id] AND sups.[Open] = 1) AS OpenTickets
    FROM FilteredList fl
    JOIN CORInd i ON i.[Id] = fl.IndId
    JOIN REFStatus s ON s.[Id] = i.[StatusId]
    WHERE fl.ManagerRank = 1
) x

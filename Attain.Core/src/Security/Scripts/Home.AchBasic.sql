-- Basic home counters of the listed achievements (SqlAchSumBasicDto, one row), appended to AchList.Cte.
-- PendingApprovals: not yet approved, approval not hidden, reached as the owner, a peer or a manager (or as administrator).
SELECT
    CAST(NULL AS int) AS Id,
    COALESCE(SUM(CASE WHEN s.[Open] = 1 THEN 1 ELSE 0 END), 0) AS [Open],
    COALESCE(SUM(CASE WHEN s.[Open] = 0 THEN 1 ELSE 0 END), 0) AS Closed,
    COUNT(*) AS [Count],
    COALESCE(SUM(CASE WHEN a.[Agree] = 0 AND a.[HideApproval] = 0 AND (fl.IndDirection IS NULL OR fl.IndDirection IN (0, 2))
        THEN 1 ELSE 0 END), 0) AS PendingApprovals
FROM FilteredList fl
JOIN CORAch a ON a.[Id] = fl.AchId
JOIN REFStatus s ON s.[Id] = a.[StatusId]
WHERE fl.IndRank = 1

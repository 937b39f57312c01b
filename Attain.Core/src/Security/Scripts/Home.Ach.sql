-- Home counters of the listed achievements (SqlAchSumDto, one row), appended to AchList.Cte.
-- Critical and Warning: the statuses Open - Critical (InternalRef 3) and Open - Warning (2); Overdue: open and past
-- the end date; indicator counters: open achievements with an expected indicator (InternalRef 16) past its due
-- date, or with none due from now on; NoDeliverable: open achievements without a description.
-- The flags are worked out per achievement first (an aggregate may not hold a subquery).
SELECT
    CAST(NULL AS int) AS Id,
    COALESCE(SUM(x.IsCritical), 0) AS Critical,
    COALESCE(SUM(x.IsWarning), 0) AS Warning,
    COALESCE(SUM(x.IsOpen), 0) AS [Open],
    COALESCE(SUM(x.IsOverdue), 0) AS Overdue,
    COALESCE(SUM(x.IsOpen * x.HasOverdueIndicators), 0) AS OverdueIndicators,
    COALESCE(SUM(x.IsOpen * (1 - x.HasFutureIndicators)), 0) AS NoFutureExpectedIndicators,
    COALESCE(SUM(x.IsOpen * x.NoDescription), 0) AS NoDeliverable
FROM
(
    SELECT
        CASE WHEN s.[InternalRef] = '3' THEN 1 ELSE 0 END AS IsCritical,
        CASE WHEN s.[InternalRef] = '2' THEN 1 ELSE 0 END AS IsWarning,
        CASE WHEN s.[Open] = 1 THEN 1 ELSE 0 END AS IsOpen,
        CASE WHEN s.[Open] = 1 AND a.[EndDate] < GETUTCDATE() THEN 1 ELSE 0 END AS IsOverdue,
        CASE WHEN EXISTS (SELECT 1 FROM CORAchToAchIndicator a2ind
                JOIN AchIndicator ind ON ind.[Id] = a2ind.[IndicatorId]
                JOIN REFStatus indst ON indst.[Id] = ind.[StatusId]
                WHERE a2ind.[AchId] = a.[Id] AND indst.[InternalRef] = '16' AND ind.[DueDate] < GETUTCDATE())
            THEN 1 ELSE 0 END AS HasOverdueIndicators,
        CASE WHEN EXISTS (SELECT 1 FROM CORAchToAchIndicator a2ind
                JOIN AchIndicator ind ON ind.[Id] = a2ind.[IndicatorId]
                JOIN REFStatus indst ON indst.[Id] = ind.[StatusId]
                WHERE a2ind.[AchId] = a.[Id] AND indst.[InternalRef] = '16' AND ind.[DueDate] >= GETUTCDATE())
            THEN 1 ELSE 0 END AS HasFutureIndicators,
        CASE WHEN a.[Description] IS NULL OR TRIM(a.[Description]) = '' THEN 1 ELSE 0 END AS NoDescription
    FROM ListQuery q
    JOIN CORAch a ON a.[Id] = q.AchId
    JOIN REFStatus s ON s.[Id] = a.[StatusId]
) x

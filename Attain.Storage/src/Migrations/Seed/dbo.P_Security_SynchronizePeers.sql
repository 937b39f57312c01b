-- Keeps the peer-view rows of one manager's team in CORIndToInd_Access. When the manager's account has
-- the setting security*peer-view-access = '1', the individuals the manager directly manages (CORIndToInd,
-- RoleId 5) are peers: with security*peer-view-access-includes (individual ids, comma separated) only
-- those listed, less those listed in security*peer-view-access-excludes. Each ordered pair of peers
-- (Ind1Id sees Ind2Id) has one row with ManagerId = @managerId and Reason = 1 (ProxyReason.Manager:
-- access that comes from the manager). Missing pairs are added (Degree 0, set by
-- P_Security_RecalculateAccessPeerView) and the manager's rows of pairs that no longer hold are deleted;
-- each change is written to CORIndToInd_AccessHistory as the storage context does (ChangeType I = 0, D = 2,
-- by the system account 0).
CREATE OR ALTER PROCEDURE [dbo].[P_Security_SynchronizePeers]
    @managerId int
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    CREATE TABLE #Peers (Ind1Id int NOT NULL, Ind2Id int NOT NULL);

    WITH Settings (InternalRef, Value) AS
    (
        SELECT s.[InternalRef], REPLACE(COALESCE(s.[Value], N''), N' ', N'')
        FROM [dbo].[AccountSetting] s
        JOIN [dbo].[CORAccount] acc ON acc.[Id] = s.[AccountId]
        WHERE acc.[IndId] = @managerId
    ),
    Members (IndId) AS
    (
        SELECT DISTINCT l.[ChildId]
        FROM [dbo].[CORIndToInd] l
        WHERE l.[ParentId] = @managerId AND l.[RoleId] = 5 AND l.[ChildId] <> @managerId
          AND EXISTS (SELECT 1 FROM Settings st WHERE st.InternalRef = N'security*peer-view-access' AND st.Value = N'1')
          AND NOT EXISTS (SELECT 1 FROM Settings st
                          WHERE st.InternalRef = N'security*peer-view-access-includes' AND st.Value <> N''
                            AND CHARINDEX(CONCAT(N',', l.[ChildId], N','), CONCAT(N',', st.Value, N',')) = 0)
          AND NOT EXISTS (SELECT 1 FROM Settings st
                          WHERE st.InternalRef = N'security*peer-view-access-excludes'
                            AND CHARINDEX(CONCAT(N',', l.[ChildId], N','), CONCAT(N',', st.Value, N',')) > 0)
    )
    INSERT INTO #Peers (Ind1Id, Ind2Id)
    SELECT m1.IndId, m2.IndId
    FROM Members m1
    JOIN Members m2 ON m2.IndId <> m1.IndId;

    BEGIN TRANSACTION;

    DELETE a
    OUTPUT deleted.[Id], deleted.[Ind1Id], deleted.[Ind2Id], deleted.[Degree], deleted.[ManagerId], deleted.[CorrelationName],
           deleted.[Reason], deleted.[CreatedAt], deleted.[CreatedBy], SYSUTCDATETIME(), 0, NULL, 2, 0, deleted.[Version] + 1
    INTO [dbo].[CORIndToInd_AccessHistory]
        ([Id], [Ind1Id], [Ind2Id], [Degree], [ManagerId], [CorrelationName], [Reason],
         [CreatedAt], [CreatedBy], [ModifiedAt], [ModifiedBy], [ProxyId], [ChangeType], [Hidden], [Version])
    FROM [dbo].[CORIndToInd_Access] a
    WHERE a.[Reason] = 1 AND a.[ManagerId] = @managerId
      AND (NOT EXISTS (SELECT 1 FROM #Peers p WHERE p.Ind1Id = a.[Ind1Id] AND p.Ind2Id = a.[Ind2Id])
           OR EXISTS (SELECT 1 FROM [dbo].[CORIndToInd_Access] o
                      WHERE o.[Reason] = 1 AND o.[ManagerId] = @managerId
                        AND o.[Ind1Id] = a.[Ind1Id] AND o.[Ind2Id] = a.[Ind2Id] AND o.[Id] < a.[Id]));

    INSERT INTO [dbo].[CORIndToInd_Access]
        ([Ind1Id], [Ind2Id], [Degree], [ManagerId], [CorrelationName], [Reason],
         [CreatedAt], [CreatedBy], [ModifiedAt], [ModifiedBy], [ProxyId], [Version])
    OUTPUT inserted.[Id], inserted.[Ind1Id], inserted.[Ind2Id], inserted.[Degree], inserted.[ManagerId], inserted.[CorrelationName],
           inserted.[Reason], inserted.[CreatedAt], inserted.[CreatedBy], inserted.[ModifiedAt], inserted.[ModifiedBy],
           inserted.[ProxyId], 0, 0, inserted.[Version]
    INTO [dbo].[CORIndToInd_AccessHistory]
        ([Id], [Ind1Id], [Ind2Id], [Degree], [ManagerId], [CorrelationName], [Reason],
         [CreatedAt], [CreatedBy], [ModifiedAt], [ModifiedBy], [ProxyId], [ChangeType], [Hidden], [Version])
    SELECT p.Ind1Id, p.Ind2Id, 0, @managerId, NULL, 1,
           SYSUTCDATETIME(), 0, SYSUTCDATETIME(), 0, NULL, 1
    FROM #Peers p
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[CORIndToInd_Access] a
                      WHERE a.[Reason] = 1 AND a.[ManagerId] = @managerId
                        AND a.[Ind1Id] = p.Ind1Id AND a.[Ind2Id] = p.Ind2Id);

    COMMIT TRANSACTION;

    DROP TABLE #Peers;
END

-- Recalculates the reach of the peer-view rows of CORIndToInd_Access (Reason = 1, ProxyReason.Manager,
-- kept by P_Security_SynchronizePeers) that the individual @peerId takes part in: the rows of the team
-- @peerId manages (ManagerId), the rows that let a peer see @peerId (Ind2Id), and the rows that let a
-- peer see someone above @peerId (whose hierarchy holds @peerId). Degree is how many levels below Ind2Id
-- the view reaches: the depth of Ind2Id's hierarchy in CORIndToInd_Inheritance (the longest Below path
-- from Ind2Id), 0 when nobody is under Ind2Id. A row whose Degree changes gets a new ModifiedAt and Version
-- (by the system account 0) and a CORIndToInd_AccessHistory row (ChangeType U = 1), as the storage context writes.
CREATE OR ALTER PROCEDURE [dbo].[P_Security_RecalculateAccessPeerView]
    @peerId int
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE [dbo].[CORIndToInd_Access]
    SET [ModifiedBy] = 0,
        [ProxyId] = NULL,
        [Degree] = (SELECT COALESCE(MAX(i.[Degree]), 0) FROM [dbo].[CORIndToInd_Inheritance] i
                    WHERE i.[Ind1Id] = [dbo].[CORIndToInd_Access].[Ind2Id] AND i.[Direction] = 2),
        [ModifiedAt] = SYSUTCDATETIME(),
        [Version] = [Version] + 1
    OUTPUT inserted.[Id], inserted.[Ind1Id], inserted.[Ind2Id], inserted.[Degree], inserted.[ManagerId], inserted.[CorrelationName],
           inserted.[Reason], inserted.[CreatedAt], inserted.[CreatedBy], inserted.[ModifiedAt], 0, NULL, 1, 0, inserted.[Version]
    INTO [dbo].[CORIndToInd_AccessHistory]
        ([Id], [Ind1Id], [Ind2Id], [Degree], [ManagerId], [CorrelationName], [Reason],
         [CreatedAt], [CreatedBy], [ModifiedAt], [ModifiedBy], [ProxyId], [ChangeType], [Hidden], [Version])
    WHERE [Reason] = 1
      AND ([ManagerId] = @peerId
           OR [Ind2Id] = @peerId
           OR [Ind2Id] IN (SELECT u.[Ind2Id] FROM [dbo].[CORIndToInd_Inheritance] u
                           WHERE u.[Ind1Id] = @peerId AND u.[Direction] = 1))
      AND [Degree] <> (SELECT COALESCE(MAX(i.[Degree]), 0) FROM [dbo].[CORIndToInd_Inheritance] i
                       WHERE i.[Ind1Id] = [dbo].[CORIndToInd_Access].[Ind2Id] AND i.[Direction] = 2);
END

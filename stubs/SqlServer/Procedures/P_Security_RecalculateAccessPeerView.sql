-- parameters: @peerId
-- Stand-in for the SQL Server procedure dbo.P_Security_RecalculateAccessPeerView (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_Security_RecalculateAccessPeerView.sql): the same work in SQLite.
-- Sets Degree of the peer-view rows of CORIndToInd_Access (Reason = 1) that @peerId takes part in (as the
-- team's manager, as the one seen, or above the one seen) to the depth of Ind2Id's hierarchy in
-- CORIndToInd_Inheritance (the longest Below path from Ind2Id, 0 when nobody is under Ind2Id); a row
-- whose Degree changes gets a new ModifiedAt and Version (by the system account 0) and a
-- CORIndToInd_AccessHistory row (ChangeType U = 1).
DROP TABLE IF EXISTS temp.PeerViewDepth;
CREATE TEMP TABLE PeerViewDepth AS
SELECT x.Id, x.Depth
FROM (SELECT a.Id, a.Degree,
             (SELECT COALESCE(MAX(i.Degree), 0) FROM CORIndToInd_Inheritance i WHERE i.Ind1Id = a.Ind2Id AND i.Direction = 2) AS Depth
      FROM CORIndToInd_Access a
      WHERE a.Reason = 1
        AND (a.ManagerId = @peerId
             OR a.Ind2Id = @peerId
             OR a.Ind2Id IN (SELECT u.Ind2Id FROM CORIndToInd_Inheritance u WHERE u.Ind1Id = @peerId AND u.Direction = 1))) x
WHERE x.Degree <> x.Depth;

UPDATE CORIndToInd_Access
SET Degree = (SELECT d.Depth FROM temp.PeerViewDepth d WHERE d.Id = CORIndToInd_Access.Id),
    ModifiedAt = strftime('%Y-%m-%d %H:%M:%f', 'now'),
    ModifiedBy = 0,
    ProxyId = NULL,
    Version = Version + 1
WHERE Id IN (SELECT d.Id FROM temp.PeerViewDepth d);

INSERT INTO CORIndToInd_AccessHistory (Id, Ind1Id, Ind2Id, Degree, ManagerId, CorrelationName, Reason, CreatedAt, CreatedBy, ModifiedAt, ModifiedBy, ProxyId, ChangeType, Hidden, Version)
SELECT a.Id, a.Ind1Id, a.Ind2Id, a.Degree, a.ManagerId, a.CorrelationName, a.Reason, a.CreatedAt, a.CreatedBy, a.ModifiedAt, a.ModifiedBy, a.ProxyId, 1, 0, a.Version
FROM CORIndToInd_Access a
WHERE a.Id IN (SELECT d.Id FROM temp.PeerViewDepth d);

DROP TABLE temp.PeerViewDepth;

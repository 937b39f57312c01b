-- parameters: @managerId
-- Stand-in for the SQL Server procedure dbo.P_Security_SynchronizePeers (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_Security_SynchronizePeers.sql): the same work in SQLite.
-- Keeps the peer-view rows of the team of @managerId in CORIndToInd_Access: when the manager's account
-- has security*peer-view-access = '1', the individuals the manager directly manages (CORIndToInd, RoleId 5)
-- are peers (only those in security*peer-view-access-includes when it lists any, less those in
-- security*peer-view-access-excludes); each ordered pair has one row (ManagerId = @managerId, Reason = 1
-- = ProxyReason.Manager). Missing pairs are added with Degree 0, rows of pairs that no longer hold deleted;
-- each change is written to CORIndToInd_AccessHistory (ChangeType I = 0, D = 2, by the system account 0).
DROP TABLE IF EXISTS temp.Peers;
CREATE TEMP TABLE Peers (Ind1Id INTEGER NOT NULL, Ind2Id INTEGER NOT NULL);

WITH
Settings (InternalRef, Value) AS
(
    SELECT s.InternalRef, replace(COALESCE(s.Value, ''), ' ', '')
    FROM AccountSetting s
    JOIN CORAccount acc ON acc.Id = s.AccountId
    WHERE acc.IndId = @managerId
),
Members (IndId) AS
(
    SELECT DISTINCT l.ChildId
    FROM CORIndToInd l
    WHERE l.ParentId = @managerId AND l.RoleId = 5 AND l.ChildId <> @managerId
      AND EXISTS (SELECT 1 FROM Settings st WHERE st.InternalRef = 'security*peer-view-access' AND st.Value = '1')
      AND NOT EXISTS (SELECT 1 FROM Settings st
                      WHERE st.InternalRef = 'security*peer-view-access-includes' AND st.Value <> ''
                        AND instr(',' || st.Value || ',', ',' || l.ChildId || ',') = 0)
      AND NOT EXISTS (SELECT 1 FROM Settings st
                      WHERE st.InternalRef = 'security*peer-view-access-excludes'
                        AND instr(',' || st.Value || ',', ',' || l.ChildId || ',') > 0)
)
INSERT INTO temp.Peers (Ind1Id, Ind2Id)
SELECT m1.IndId, m2.IndId
FROM Members m1
JOIN Members m2 ON m2.IndId <> m1.IndId;

INSERT INTO CORIndToInd_AccessHistory (Id, Ind1Id, Ind2Id, Degree, ManagerId, CorrelationName, Reason, CreatedAt, CreatedBy, ModifiedAt, ModifiedBy, ProxyId, ChangeType, Hidden, Version)
SELECT Id, Ind1Id, Ind2Id, Degree, ManagerId, CorrelationName, Reason, CreatedAt, CreatedBy, strftime('%Y-%m-%d %H:%M:%f', 'now'), 0, NULL, 2, 0, Version + 1
FROM CORIndToInd_Access
WHERE Reason = 1 AND ManagerId = @managerId
  AND (NOT EXISTS (SELECT 1 FROM temp.Peers p WHERE p.Ind1Id = CORIndToInd_Access.Ind1Id AND p.Ind2Id = CORIndToInd_Access.Ind2Id)
       OR EXISTS (SELECT 1 FROM CORIndToInd_Access o
                  WHERE o.Reason = 1 AND o.ManagerId = @managerId
                    AND o.Ind1Id = CORIndToInd_Access.Ind1Id AND o.Ind2Id = CORIndToInd_Access.Ind2Id
                    AND o.Id < CORIndToInd_Access.Id));

DELETE FROM CORIndToInd_Access
WHERE Reason = 1 AND ManagerId = @managerId
  AND (NOT EXISTS (SELECT 1 FROM temp.Peers p WHERE p.Ind1Id = CORIndToInd_Access.Ind1Id AND p.Ind2Id = CORIndToInd_Access.Ind2Id)
       OR EXISTS (SELECT 1 FROM CORIndToInd_Access o
                  WHERE o.Reason = 1 AND o.ManagerId = @managerId
                    AND o.Ind1Id = CORIndToInd_Access.Ind1Id AND o.Ind2Id = CORIndToInd_Access.Ind2Id
                    AND o.Id < CORIndToInd_Access.Id));

DROP TABLE IF EXISTS temp.PeersLastId;
CREATE TEMP TABLE PeersLastId AS SELECT COALESCE(MAX(Id), 0) AS Id FROM CORIndToInd_Access;

INSERT INTO CORIndToInd_Access
    (Ind1Id, Ind2Id, Degree, ManagerId, CorrelationName, Reason, CreatedAt, CreatedBy, ModifiedAt, ModifiedBy, ProxyId, Version)
SELECT p.Ind1Id, p.Ind2Id, 0, @managerId, NULL, 1,
       strftime('%Y-%m-%d %H:%M:%f', 'now'), 0, strftime('%Y-%m-%d %H:%M:%f', 'now'), 0, NULL, 1
FROM temp.Peers p
WHERE NOT EXISTS (SELECT 1 FROM CORIndToInd_Access a
                  WHERE a.Reason = 1 AND a.ManagerId = @managerId AND a.Ind1Id = p.Ind1Id AND a.Ind2Id = p.Ind2Id);

INSERT INTO CORIndToInd_AccessHistory (Id, Ind1Id, Ind2Id, Degree, ManagerId, CorrelationName, Reason, CreatedAt, CreatedBy, ModifiedAt, ModifiedBy, ProxyId, ChangeType, Hidden, Version)
SELECT a.Id, a.Ind1Id, a.Ind2Id, a.Degree, a.ManagerId, a.CorrelationName, a.Reason, a.CreatedAt, a.CreatedBy, a.ModifiedAt, a.ModifiedBy, a.ProxyId, 0, 0, a.Version
FROM CORIndToInd_Access a
WHERE a.Id > (SELECT Id FROM temp.PeersLastId) AND a.Reason = 1 AND a.ManagerId = @managerId;

DROP TABLE temp.PeersLastId;
DROP TABLE temp.Peers;

-- parameters: @peerId
-- Stand-in for the SQL Server procedure dbo.P_Security_RecalculateAccessPeerView (the T-SQL is
-- 011_AttainStorage/src/Migrations/Seed/dbo.P_Security_RecalculateAccessPeerView.sql): the same work in SQLite.
-- Sets Degree of the peer-view rows of CORIndToInd_Access (Reason = 1) that @peerId takes part in (as the
-- team's manager, as the one seen, or above the one seen) to the depth of Ind2Id's hierarchy in
-- CORIndToInd_Inheritance (the longest Below path from Ind2Id, 0 when nobody is under Ind2Id); a row
-- whose Degree changes gets a new ModifiedAt and Version.
UPDATE CORIndToInd_Access
SET Degree = (SELECT COALESCE(MAX(i.Degree), 0) FROM CORIndToInd_Inheritance i
              WHERE i.Ind1Id = CORIndToInd_Access.Ind2Id AND i.Direction = 2),
    ModifiedAt = strftime('%Y-%m-%d %H:%M:%f', 'now'),
    Version = Version + 1
WHERE Reason = 1
  AND (ManagerId = @peerId
       OR Ind2Id = @peerId
       OR Ind2Id IN (SELECT u.Ind2Id FROM CORIndToInd_Inheritance u WHERE u.Ind1Id = @peerId AND u.Direction = 1))
  AND Degree <> (SELECT COALESCE(MAX(i.Degree), 0) FROM CORIndToInd_Inheritance i
                 WHERE i.Ind1Id = CORIndToInd_Access.Ind2Id AND i.Direction = 2);

-- parameters: @parentIndId, @childIndId
-- Stand-in for the SQL Server procedure dbo.P_IndToInd_InheritanceUpdateOnLink (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_IndToInd_InheritanceUpdateOnLink.sql): the same work in SQLite.
-- After the link @parentIndId -> @childIndId was added to CORIndToInd (Manager links, RoleId 5), adds every path over it to
-- CORIndToInd_Inheritance: (ancestor of the parent, or the parent) down to (descendant of the child, or
-- the child) as a Below row, and read upwards as an Above row. Rows already there are not repeated, no
-- path passes an individual twice, and nothing is added when the link is not in CORIndToInd (Manager links, RoleId 5). Both
-- individuals get their Self row when they have none.
INSERT INTO CORIndToInd_Inheritance (Ind1Id, Ind2Id, Direction, Degree, Path)
SELECT a.Id, a.Id, 0, 0, '-' || a.Id || '-'
FROM CORInd a
WHERE a.Id IN (@parentIndId, @childIndId)
  AND NOT EXISTS (SELECT 1 FROM CORIndToInd_Inheritance i WHERE i.Ind1Id = a.Id AND i.Ind2Id = a.Id AND i.Degree = 0);

WITH
Anc (AncId, Degree, Path) AS
(
    SELECT i.Ind1Id, i.Degree, i.Path FROM CORIndToInd_Inheritance i
    WHERE i.Ind2Id = @parentIndId AND i.Direction = 2 AND i.Degree > 0
    UNION
    SELECT @parentIndId, 0, '-' || @parentIndId || '-'
),
Des (DesId, Degree, Path) AS
(
    SELECT i.Ind2Id, i.Degree, i.Path FROM CORIndToInd_Inheritance i
    WHERE i.Ind1Id = @childIndId AND i.Direction = 2 AND i.Degree > 0
    UNION
    SELECT @childIndId, 0, '-' || @childIndId || '-'
),
Paths (Ind1Id, Ind2Id, Degree, Path) AS
(
    SELECT a.AncId, d.DesId, a.Degree + d.Degree + 1, a.Path || substr(d.Path, 2)
    FROM Anc a
    CROSS JOIN Des d
    WHERE EXISTS (SELECT 1 FROM CORIndToInd l WHERE l.RoleId = 5 AND l.ParentId = @parentIndId AND l.ChildId = @childIndId)
      AND NOT EXISTS (SELECT 1 FROM Des x
                      WHERE instr(a.Path, '-' || x.DesId || '-') > 0 AND instr(d.Path, '-' || x.DesId || '-') > 0)
)
INSERT INTO CORIndToInd_Inheritance (Ind1Id, Ind2Id, Direction, Degree, Path)
SELECT p.Ind1Id, p.Ind2Id, 2, p.Degree, p.Path
FROM Paths p
WHERE NOT EXISTS (SELECT 1 FROM CORIndToInd_Inheritance i
                  WHERE i.Ind1Id = p.Ind1Id AND i.Ind2Id = p.Ind2Id AND i.Direction = 2 AND i.Path = p.Path);

WITH
DesUp (DesId, Degree, Path) AS
(
    SELECT i.Ind1Id, i.Degree, i.Path FROM CORIndToInd_Inheritance i
    WHERE i.Ind2Id = @childIndId AND i.Direction = 1 AND i.Degree > 0
    UNION
    SELECT @childIndId, 0, '-' || @childIndId || '-'
),
AncUp (AncId, Degree, Path) AS
(
    SELECT i.Ind2Id, i.Degree, i.Path FROM CORIndToInd_Inheritance i
    WHERE i.Ind1Id = @parentIndId AND i.Direction = 1 AND i.Degree > 0
    UNION
    SELECT @parentIndId, 0, '-' || @parentIndId || '-'
),
Paths (Ind1Id, Ind2Id, Degree, Path) AS
(
    SELECT d.DesId, a.AncId, d.Degree + a.Degree + 1, d.Path || substr(a.Path, 2)
    FROM DesUp d
    CROSS JOIN AncUp a
    WHERE EXISTS (SELECT 1 FROM CORIndToInd l WHERE l.RoleId = 5 AND l.ParentId = @parentIndId AND l.ChildId = @childIndId)
      AND NOT EXISTS (SELECT 1 FROM DesUp x
                      WHERE instr(d.Path, '-' || x.DesId || '-') > 0 AND instr(a.Path, '-' || x.DesId || '-') > 0)
)
INSERT INTO CORIndToInd_Inheritance (Ind1Id, Ind2Id, Direction, Degree, Path)
SELECT p.Ind1Id, p.Ind2Id, 1, p.Degree, p.Path
FROM Paths p
WHERE NOT EXISTS (SELECT 1 FROM CORIndToInd_Inheritance i
                  WHERE i.Ind1Id = p.Ind1Id AND i.Ind2Id = p.Ind2Id AND i.Direction = 1 AND i.Path = p.Path);

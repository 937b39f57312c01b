-- parameters: @parentAchId, @childAchId
-- Stand-in for the SQL Server procedure dbo.P_AchToAch_InheritanceUpdateOnLink (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_AchToAch_InheritanceUpdateOnLink.sql): the same work in SQLite.
-- After the link @parentAchId -> @childAchId was added to CORAchToAch, adds every path over it to
-- CORAchToAch_Inheritance: (ancestor of the parent, or the parent) down to (descendant of the child, or
-- the child) as a Below row, and read upwards as an Above row. Rows already there are not repeated, no
-- path passes an achievement twice, and nothing is added when the link is not in CORAchToAch. Both
-- achievements get their Self row when they have none.
INSERT INTO CORAchToAch_Inheritance (Ach1Id, Ach2Id, Direction, Degree, Path)
SELECT a.Id, a.Id, 0, 0, '-' || a.Id || '-'
FROM CORAch a
WHERE a.Id IN (@parentAchId, @childAchId)
  AND NOT EXISTS (SELECT 1 FROM CORAchToAch_Inheritance i WHERE i.Ach1Id = a.Id AND i.Ach2Id = a.Id AND i.Degree = 0);

WITH
Anc (AncId, Degree, Path) AS
(
    SELECT i.Ach1Id, i.Degree, i.Path FROM CORAchToAch_Inheritance i
    WHERE i.Ach2Id = @parentAchId AND i.Direction = 2 AND i.Degree > 0
    UNION
    SELECT @parentAchId, 0, '-' || @parentAchId || '-'
),
Des (DesId, Degree, Path) AS
(
    SELECT i.Ach2Id, i.Degree, i.Path FROM CORAchToAch_Inheritance i
    WHERE i.Ach1Id = @childAchId AND i.Direction = 2 AND i.Degree > 0
    UNION
    SELECT @childAchId, 0, '-' || @childAchId || '-'
),
Paths (Ach1Id, Ach2Id, Degree, Path) AS
(
    SELECT a.AncId, d.DesId, a.Degree + d.Degree + 1, a.Path || substr(d.Path, 2)
    FROM Anc a
    CROSS JOIN Des d
    WHERE EXISTS (SELECT 1 FROM CORAchToAch l WHERE l.ParentId = @parentAchId AND l.ChildId = @childAchId)
      AND NOT EXISTS (SELECT 1 FROM Des x
                      WHERE instr(a.Path, '-' || x.DesId || '-') > 0 AND instr(d.Path, '-' || x.DesId || '-') > 0)
)
INSERT INTO CORAchToAch_Inheritance (Ach1Id, Ach2Id, Direction, Degree, Path)
SELECT p.Ach1Id, p.Ach2Id, 2, p.Degree, p.Path
FROM Paths p
WHERE NOT EXISTS (SELECT 1 FROM CORAchToAch_Inheritance i
                  WHERE i.Ach1Id = p.Ach1Id AND i.Ach2Id = p.Ach2Id AND i.Direction = 2 AND i.Path = p.Path);

WITH
DesUp (DesId, Degree, Path) AS
(
    SELECT i.Ach1Id, i.Degree, i.Path FROM CORAchToAch_Inheritance i
    WHERE i.Ach2Id = @childAchId AND i.Direction = 1 AND i.Degree > 0
    UNION
    SELECT @childAchId, 0, '-' || @childAchId || '-'
),
AncUp (AncId, Degree, Path) AS
(
    SELECT i.Ach2Id, i.Degree, i.Path FROM CORAchToAch_Inheritance i
    WHERE i.Ach1Id = @parentAchId AND i.Direction = 1 AND i.Degree > 0
    UNION
    SELECT @parentAchId, 0, '-' || @parentAchId || '-'
),
Paths (Ach1Id, Ach2Id, Degree, Path) AS
(
    SELECT d.DesId, a.AncId, d.Degree + a.Degree + 1, d.Path || substr(a.Path, 2)
    FROM DesUp d
    CROSS JOIN AncUp a
    WHERE EXISTS (SELECT 1 FROM CORAchToAch l WHERE l.ParentId = @parentAchId AND l.ChildId = @childAchId)
      AND NOT EXISTS (SELECT 1 FROM DesUp x
                      WHERE instr(d.Path, '-' || x.DesId || '-') > 0 AND instr(a.Path, '-' || x.DesId || '-') > 0)
)
INSERT INTO CORAchToAch_Inheritance (Ach1Id, Ach2Id, Direction, Degree, Path)
SELECT p.Ach1Id, p.Ach2Id, 1, p.Degree, p.Path
FROM Paths p
WHERE NOT EXISTS (SELECT 1 FROM CORAchToAch_Inheritance i
                  WHERE i.Ach1Id = p.Ach1Id AND i.Ach2Id = p.Ach2Id AND i.Direction = 1 AND i.Path = p.Path);

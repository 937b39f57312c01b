-- parameters:
-- Stand-in for the SQL Server procedure dbo.P_AchToAch_InheritanceRebuild (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_AchToAch_InheritanceRebuild.sql): the same work in SQLite.
-- Rebuilds CORAchToAch_Inheritance from the CORAchToAch links (ParentId above ChildId): a Self row
-- (X, X, 0, 0, '-X-') per achievement, and per simple path of n links from A down to D a Below row
-- (A, D, 2, n, '-A-...-D-') and an Above row (D, A, 1, n, '-D-...-A-'). Right rows are kept; wrong,
-- stale and repeated rows are deleted and missing rows added.
DROP TABLE IF EXISTS temp.AchClosure;
CREATE TEMP TABLE AchClosure (Ach1Id INTEGER NOT NULL, Ach2Id INTEGER NOT NULL, Direction INTEGER NOT NULL, Degree INTEGER NOT NULL, Path TEXT NOT NULL);

INSERT INTO temp.AchClosure (Ach1Id, Ach2Id, Direction, Degree, Path)
SELECT a.Id, a.Id, 0, 0, '-' || a.Id || '-'
FROM CORAch a;

WITH RECURSIVE
Links AS
(
    SELECT l.ParentId, l.ChildId FROM CORAchToAch l WHERE l.ParentId <> l.ChildId
),
Down (Ach1Id, Ach2Id, Degree, Path) AS
(
    SELECT k.ParentId, k.ChildId, 1, '-' || k.ParentId || '-' || k.ChildId || '-' FROM Links k
    UNION ALL
    SELECT d.Ach1Id, k.ChildId, d.Degree + 1, d.Path || k.ChildId || '-'
    FROM Down d
    JOIN Links k ON k.ParentId = d.Ach2Id
    WHERE instr(d.Path, '-' || k.ChildId || '-') = 0
)
INSERT INTO temp.AchClosure (Ach1Id, Ach2Id, Direction, Degree, Path)
SELECT d.Ach1Id, d.Ach2Id, 2, d.Degree, d.Path FROM Down d;

WITH RECURSIVE
Links AS
(
    SELECT l.ParentId, l.ChildId FROM CORAchToAch l WHERE l.ParentId <> l.ChildId
),
Up (Ach1Id, Ach2Id, Degree, Path) AS
(
    SELECT k.ChildId, k.ParentId, 1, '-' || k.ChildId || '-' || k.ParentId || '-' FROM Links k
    UNION ALL
    SELECT u.Ach1Id, k.ParentId, u.Degree + 1, u.Path || k.ParentId || '-'
    FROM Up u
    JOIN Links k ON k.ChildId = u.Ach2Id
    WHERE instr(u.Path, '-' || k.ParentId || '-') = 0
)
INSERT INTO temp.AchClosure (Ach1Id, Ach2Id, Direction, Degree, Path)
SELECT u.Ach1Id, u.Ach2Id, 1, u.Degree, u.Path FROM Up u;

DELETE FROM CORAchToAch_Inheritance
WHERE NOT EXISTS (SELECT 1 FROM temp.AchClosure c
                  WHERE c.Ach1Id = CORAchToAch_Inheritance.Ach1Id AND c.Ach2Id = CORAchToAch_Inheritance.Ach2Id
                    AND c.Direction = CORAchToAch_Inheritance.Direction AND c.Degree = CORAchToAch_Inheritance.Degree
                    AND c.Path = CORAchToAch_Inheritance.Path)
   OR EXISTS (SELECT 1 FROM CORAchToAch_Inheritance o
              WHERE o.Ach1Id = CORAchToAch_Inheritance.Ach1Id AND o.Ach2Id = CORAchToAch_Inheritance.Ach2Id
                AND o.Direction = CORAchToAch_Inheritance.Direction AND o.Degree = CORAchToAch_Inheritance.Degree
                AND o.Path = CORAchToAch_Inheritance.Path AND o.Id < CORAchToAch_Inheritance.Id);

INSERT INTO CORAchToAch_Inheritance (Ach1Id, Ach2Id, Direction, Degree, Path)
SELECT c.Ach1Id, c.Ach2Id, c.Direction, c.Degree, c.Path
FROM temp.AchClosure c
WHERE NOT EXISTS (SELECT 1 FROM CORAchToAch_Inheritance i
                  WHERE i.Ach1Id = c.Ach1Id AND i.Ach2Id = c.Ach2Id AND i.Direction = c.Direction
                    AND i.Degree = c.Degree AND i.Path = c.Path);

DROP TABLE temp.AchClosure;

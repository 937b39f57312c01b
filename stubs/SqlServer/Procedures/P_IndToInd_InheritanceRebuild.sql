-- parameters:
-- Stand-in for the SQL Server procedure dbo.P_IndToInd_InheritanceRebuild (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_IndToInd_InheritanceRebuild.sql): the same work in SQLite.
-- Rebuilds CORIndToInd_Inheritance from the CORIndToInd Manager links (RoleId 5, ParentId manages ChildId): a Self row
-- (X, X, 0, 0, '-X-') per individual, and per simple path of n links from A down to D a Below row
-- (A, D, 2, n, '-A-...-D-') and an Above row (D, A, 1, n, '-D-...-A-'). Right rows are kept; wrong,
-- stale and repeated rows are deleted and missing rows added.
DROP TABLE IF EXISTS temp.IndClosure;
CREATE TEMP TABLE IndClosure (Ind1Id INTEGER NOT NULL, Ind2Id INTEGER NOT NULL, Direction INTEGER NOT NULL, Degree INTEGER NOT NULL, Path TEXT NOT NULL);

INSERT INTO temp.IndClosure (Ind1Id, Ind2Id, Direction, Degree, Path)
SELECT a.Id, a.Id, 0, 0, '-' || a.Id || '-'
FROM CORInd a;

WITH RECURSIVE
Links AS
(
    SELECT l.ParentId, l.ChildId FROM CORIndToInd l WHERE l.RoleId = 5 AND l.ParentId <> l.ChildId
),
Down (Ind1Id, Ind2Id, Degree, Path) AS
(
    SELECT k.ParentId, k.ChildId, 1, '-' || k.ParentId || '-' || k.ChildId || '-' FROM Links k
    UNION ALL
    SELECT d.Ind1Id, k.ChildId, d.Degree + 1, d.Path || k.ChildId || '-'
    FROM Down d
    JOIN Links k ON k.ParentId = d.Ind2Id
    WHERE instr(d.Path, '-' || k.ChildId || '-') = 0
)
INSERT INTO temp.IndClosure (Ind1Id, Ind2Id, Direction, Degree, Path)
SELECT d.Ind1Id, d.Ind2Id, 2, d.Degree, d.Path FROM Down d;

WITH RECURSIVE
Links AS
(
    SELECT l.ParentId, l.ChildId FROM CORIndToInd l WHERE l.RoleId = 5 AND l.ParentId <> l.ChildId
),
Up (Ind1Id, Ind2Id, Degree, Path) AS
(
    SELECT k.ChildId, k.ParentId, 1, '-' || k.ChildId || '-' || k.ParentId || '-' FROM Links k
    UNION ALL
    SELECT u.Ind1Id, k.ParentId, u.Degree + 1, u.Path || k.ParentId || '-'
    FROM Up u
    JOIN Links k ON k.ChildId = u.Ind2Id
    WHERE instr(u.Path, '-' || k.ParentId || '-') = 0
)
INSERT INTO temp.IndClosure (Ind1Id, Ind2Id, Direction, Degree, Path)
SELECT u.Ind1Id, u.Ind2Id, 1, u.Degree, u.Path FROM Up u;

DELETE FROM CORIndToInd_Inheritance
WHERE NOT EXISTS (SELECT 1 FROM temp.IndClosure c
                  WHERE c.Ind1Id = CORIndToInd_Inheritance.Ind1Id AND c.Ind2Id = CORIndToInd_Inheritance.Ind2Id
                    AND c.Direction = CORIndToInd_Inheritance.Direction AND c.Degree = CORIndToInd_Inheritance.Degree
                    AND c.Path = CORIndToInd_Inheritance.Path)
   OR EXISTS (SELECT 1 FROM CORIndToInd_Inheritance o
              WHERE o.Ind1Id = CORIndToInd_Inheritance.Ind1Id AND o.Ind2Id = CORIndToInd_Inheritance.Ind2Id
                AND o.Direction = CORIndToInd_Inheritance.Direction AND o.Degree = CORIndToInd_Inheritance.Degree
                AND o.Path = CORIndToInd_Inheritance.Path AND o.Id < CORIndToInd_Inheritance.Id);

INSERT INTO CORIndToInd_Inheritance (Ind1Id, Ind2Id, Direction, Degree, Path)
SELECT c.Ind1Id, c.Ind2Id, c.Direction, c.Degree, c.Path
FROM temp.IndClosure c
WHERE NOT EXISTS (SELECT 1 FROM CORIndToInd_Inheritance i
                  WHERE i.Ind1Id = c.Ind1Id AND i.Ind2Id = c.Ind2Id AND i.Direction = c.Direction
                    AND i.Degree = c.Degree AND i.Path = c.Path);

DROP TABLE temp.IndClosure;

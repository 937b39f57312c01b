-- Rebuilds CORAchToAch_Inheritance, the flattened achievement hierarchy, from the CORAchToAch links
-- (ParentId above ChildId). One row per achievement and path:
--   (X, X, Direction 0 = Self, Degree 0, Path '-X-') for every achievement;
--   (A, D, Direction 2 = Below, Degree n, Path '-A-...-D-') for every simple path of n links from A down to D;
--   (D, A, Direction 1 = Above, Degree n, Path '-D-...-A-') for the same path read upwards.
-- Rows that are already right are kept; wrong, stale and repeated rows are deleted and missing rows added.
CREATE OR ALTER PROCEDURE [dbo].[P_AchToAch_InheritanceRebuild]
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    CREATE TABLE #Closure
    (
        Ach1Id int NOT NULL,
        Ach2Id int NOT NULL,
        Direction int NOT NULL,
        Degree int NOT NULL,
        Path nvarchar(max) COLLATE DATABASE_DEFAULT NOT NULL
    );

    INSERT INTO #Closure (Ach1Id, Ach2Id, Direction, Degree, Path)
    SELECT a.[Id], a.[Id], 0, 0, CONCAT(N'-', a.[Id], N'-')
    FROM [dbo].[CORAch] a;

    WITH Links AS
    (
        SELECT l.[ParentId], l.[ChildId]
        FROM [dbo].[CORAchToAch] l
        WHERE l.[ParentId] <> l.[ChildId]
    ),
    Down (Ach1Id, Ach2Id, Degree, Path) AS
    (
        SELECT k.[ParentId], k.[ChildId], 1, CAST(CONCAT(N'-', k.[ParentId], N'-', k.[ChildId], N'-') AS nvarchar(max))
        FROM Links k
        UNION ALL
        SELECT d.Ach1Id, k.[ChildId], d.Degree + 1, CAST(CONCAT(d.Path, k.[ChildId], N'-') AS nvarchar(max))
        FROM Down d
        JOIN Links k ON k.[ParentId] = d.Ach2Id
        WHERE CHARINDEX(CONCAT(N'-', k.[ChildId], N'-'), d.Path) = 0
    )
    INSERT INTO #Closure (Ach1Id, Ach2Id, Direction, Degree, Path)
    SELECT d.Ach1Id, d.Ach2Id, 2, d.Degree, d.Path
    FROM Down d
    OPTION (MAXRECURSION 0);

    WITH Links AS
    (
        SELECT l.[ParentId], l.[ChildId]
        FROM [dbo].[CORAchToAch] l
        WHERE l.[ParentId] <> l.[ChildId]
    ),
    Up (Ach1Id, Ach2Id, Degree, Path) AS
    (
        SELECT k.[ChildId], k.[ParentId], 1, CAST(CONCAT(N'-', k.[ChildId], N'-', k.[ParentId], N'-') AS nvarchar(max))
        FROM Links k
        UNION ALL
        SELECT u.Ach1Id, k.[ParentId], u.Degree + 1, CAST(CONCAT(u.Path, k.[ParentId], N'-') AS nvarchar(max))
        FROM Up u
        JOIN Links k ON k.[ChildId] = u.Ach2Id
        WHERE CHARINDEX(CONCAT(N'-', k.[ParentId], N'-'), u.Path) = 0
    )
    INSERT INTO #Closure (Ach1Id, Ach2Id, Direction, Degree, Path)
    SELECT u.Ach1Id, u.Ach2Id, 1, u.Degree, u.Path
    FROM Up u
    OPTION (MAXRECURSION 0);

    BEGIN TRANSACTION;

    DELETE i
    FROM [dbo].[CORAchToAch_Inheritance] i
    WHERE NOT EXISTS (SELECT 1 FROM #Closure c
                      WHERE c.Ach1Id = i.[Ach1Id] AND c.Ach2Id = i.[Ach2Id] AND c.Direction = i.[Direction]
                        AND c.Degree = i.[Degree] AND c.Path = i.[Path])
       OR EXISTS (SELECT 1 FROM [dbo].[CORAchToAch_Inheritance] o
                  WHERE o.[Ach1Id] = i.[Ach1Id] AND o.[Ach2Id] = i.[Ach2Id] AND o.[Direction] = i.[Direction]
                    AND o.[Degree] = i.[Degree] AND o.[Path] = i.[Path] AND o.[Id] < i.[Id]);

    INSERT INTO [dbo].[CORAchToAch_Inheritance] ([Ach1Id], [Ach2Id], [Direction], [Degree], [Path])
    SELECT c.Ach1Id, c.Ach2Id, c.Direction, c.Degree, c.Path
    FROM #Closure c
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[CORAchToAch_Inheritance] i
                      WHERE i.[Ach1Id] = c.Ach1Id AND i.[Ach2Id] = c.Ach2Id AND i.[Direction] = c.Direction
                        AND i.[Degree] = c.Degree AND i.[Path] = c.Path);

    COMMIT TRANSACTION;

    DROP TABLE #Closure;
END

-- Rebuilds CORIndToInd_Inheritance, the flattened individual hierarchy, from the CORIndToInd links of
-- the role "Manager" (RoleId 5: ParentId directly manages ChildId). One row per individual and path:
--   (X, X, Direction 0 = Self, Degree 0, Path '-X-') for every individual;
--   (M, R, Direction 2 = Below, Degree n, Path '-M-...-R-') for every simple chain of n links from M down to R;
--   (R, M, Direction 1 = Above, Degree n, Path '-R-...-M-') for the same chain read upwards.
-- Rows that are already right are kept; wrong, stale and repeated rows are deleted and missing rows added.
CREATE OR ALTER PROCEDURE [dbo].[P_IndToInd_InheritanceRebuild]
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    CREATE TABLE #Closure
    (
        Ind1Id int NOT NULL,
        Ind2Id int NOT NULL,
        Direction int NOT NULL,
        Degree int NOT NULL,
        Path nvarchar(max) COLLATE DATABASE_DEFAULT NOT NULL
    );

    INSERT INTO #Closure (Ind1Id, Ind2Id, Direction, Degree, Path)
    SELECT a.[Id], a.[Id], 0, 0, CONCAT(N'-', a.[Id], N'-')
    FROM [dbo].[CORInd] a;

    WITH Links AS
    (
        SELECT l.[ParentId], l.[ChildId]
        FROM [dbo].[CORIndToInd] l
        WHERE l.[RoleId] = 5 AND l.[ParentId] <> l.[ChildId]
    ),
    Down (Ind1Id, Ind2Id, Degree, Path) AS
    (
        SELECT k.[ParentId], k.[ChildId], 1, CAST(CONCAT(N'-', k.[ParentId], N'-', k.[ChildId], N'-') AS nvarchar(max))
        FROM Links k
        UNION ALL
        SELECT d.Ind1Id, k.[ChildId], d.Degree + 1, CAST(CONCAT(d.Path, k.[ChildId], N'-') AS nvarchar(max))
        FROM Down d
        JOIN Links k ON k.[ParentId] = d.Ind2Id
        WHERE CHARINDEX(CONCAT(N'-', k.[ChildId], N'-'), d.Path) = 0
    )
    INSERT INTO #Closure (Ind1Id, Ind2Id, Direction, Degree, Path)
    SELECT d.Ind1Id, d.Ind2Id, 2, d.Degree, d.Path
    FROM Down d
    OPTION (MAXRECURSION 0);

    WITH Links AS
    (
        SELECT l.[ParentId], l.[ChildId]
        FROM [dbo].[CORIndToInd] l
        WHERE l.[RoleId] = 5 AND l.[ParentId] <> l.[ChildId]
    ),
    Up (Ind1Id, Ind2Id, Degree, Path) AS
    (
        SELECT k.[ChildId], k.[ParentId], 1, CAST(CONCAT(N'-', k.[ChildId], N'-', k.[ParentId], N'-') AS nvarchar(max))
        FROM Links k
        UNION ALL
        SELECT u.Ind1Id, k.[ParentId], u.Degree + 1, CAST(CONCAT(u.Path, k.[ParentId], N'-') AS nvarchar(max))
        FROM Up u
        JOIN Links k ON k.[ChildId] = u.Ind2Id
        WHERE CHARINDEX(CONCAT(N'-', k.[ParentId], N'-'), u.Path) = 0
    )
    INSERT INTO #Closure (Ind1Id, Ind2Id, Direction, Degree, Path)
    SELECT u.Ind1Id, u.Ind2Id, 1, u.Degree, u.Path
    FROM Up u
    OPTION (MAXRECURSION 0);

    BEGIN TRANSACTION;

    DELETE i
    FROM [dbo].[CORIndToInd_Inheritance] i
    WHERE NOT EXISTS (SELECT 1 FROM #Closure c
                      WHERE c.Ind1Id = i.[Ind1Id] AND c.Ind2Id = i.[Ind2Id] AND c.Direction = i.[Direction]
                        AND c.Degree = i.[Degree] AND c.Path = i.[Path])
       OR EXISTS (SELECT 1 FROM [dbo].[CORIndToInd_Inheritance] o
                  WHERE o.[Ind1Id] = i.[Ind1Id] AND o.[Ind2Id] = i.[Ind2Id] AND o.[Direction] = i.[Direction]
                    AND o.[Degree] = i.[Degree] AND o.[Path] = i.[Path] AND o.[Id] < i.[Id]);

    INSERT INTO [dbo].[CORIndToInd_Inheritance] ([Ind1Id], [Ind2Id], [Direction], [Degree], [Path])
    SELECT c.Ind1Id, c.Ind2Id, c.Direction, c.Degree, c.Path
    FROM #Closure c
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[CORIndToInd_Inheritance] i
                      WHERE i.[Ind1Id] = c.Ind1Id AND i.[Ind2Id] = c.Ind2Id AND i.[Direction] = c.Direction
                        AND i.[Degree] = c.Degree AND i.[Path] = c.Path);

    COMMIT TRANSACTION;

    DROP TABLE #Closure;
END

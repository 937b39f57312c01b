-- Brings CORAchToAch_Inheritance up to date after the link @parentAchId -> @childAchId was added to
-- CORAchToAch (see P_AchToAch_InheritanceRebuild for the rows). Every path that runs over the new link
-- is added: each ancestor of the parent (and the parent) down to each descendant of the child (and the
-- child) as a Below row, and the same path read upwards as an Above row. Rows already there are not
-- repeated, a path that would pass an achievement twice is not made, and nothing is added when the link
-- is not in CORAchToAch. Both achievements get their Self row when they have none.
CREATE OR ALTER PROCEDURE [dbo].[P_AchToAch_InheritanceUpdateOnLink]
    @parentAchId int,
    @childAchId int
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    BEGIN TRANSACTION;

    INSERT INTO [dbo].[CORAchToAch_Inheritance] ([Ach1Id], [Ach2Id], [Direction], [Degree], [Path])
    SELECT a.[Id], a.[Id], 0, 0, CONCAT(N'-', a.[Id], N'-')
    FROM [dbo].[CORAch] a
    WHERE a.[Id] IN (@parentAchId, @childAchId)
      AND NOT EXISTS (SELECT 1 FROM [dbo].[CORAchToAch_Inheritance] i
                      WHERE i.[Ach1Id] = a.[Id] AND i.[Ach2Id] = a.[Id] AND i.[Degree] = 0);

    -- Below: (ancestor of the parent) -> parent -> child -> (descendant of the child)
    WITH Anc (AncId, Degree, Path) AS
    (
        SELECT i.[Ach1Id], i.[Degree], i.[Path]
        FROM [dbo].[CORAchToAch_Inheritance] i
        WHERE i.[Ach2Id] = @parentAchId AND i.[Direction] = 2 AND i.[Degree] > 0
        UNION
        SELECT @parentAchId, 0, CAST(CONCAT(N'-', @parentAchId, N'-') AS nvarchar(max))
    ),
    Des (DesId, Degree, Path) AS
    (
        SELECT i.[Ach2Id], i.[Degree], i.[Path]
        FROM [dbo].[CORAchToAch_Inheritance] i
        WHERE i.[Ach1Id] = @childAchId AND i.[Direction] = 2 AND i.[Degree] > 0
        UNION
        SELECT @childAchId, 0, CAST(CONCAT(N'-', @childAchId, N'-') AS nvarchar(max))
    ),
    Paths (Ach1Id, Ach2Id, Degree, Path) AS
    (
        SELECT a.AncId, d.DesId, a.Degree + d.Degree + 1, CONCAT(a.Path, SUBSTRING(d.Path, 2, LEN(d.Path)))
        FROM Anc a
        CROSS JOIN Des d
        WHERE EXISTS (SELECT 1 FROM [dbo].[CORAchToAch] l WHERE l.[ParentId] = @parentAchId AND l.[ChildId] = @childAchId)
          AND NOT EXISTS (SELECT 1 FROM Des x
                          WHERE CHARINDEX(CONCAT(N'-', x.DesId, N'-'), a.Path) > 0
                            AND CHARINDEX(CONCAT(N'-', x.DesId, N'-'), d.Path) > 0)
    )
    INSERT INTO [dbo].[CORAchToAch_Inheritance] ([Ach1Id], [Ach2Id], [Direction], [Degree], [Path])
    SELECT p.Ach1Id, p.Ach2Id, 2, p.Degree, p.Path
    FROM Paths p
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[CORAchToAch_Inheritance] i
                      WHERE i.[Ach1Id] = p.Ach1Id AND i.[Ach2Id] = p.Ach2Id AND i.[Direction] = 2 AND i.[Path] = p.Path);

    -- Above: (descendant of the child) -> child -> parent -> (ancestor of the parent)
    WITH DesUp (DesId, Degree, Path) AS
    (
        SELECT i.[Ach1Id], i.[Degree], i.[Path]
        FROM [dbo].[CORAchToAch_Inheritance] i
        WHERE i.[Ach2Id] = @childAchId AND i.[Direction] = 1 AND i.[Degree] > 0
        UNION
        SELECT @childAchId, 0, CAST(CONCAT(N'-', @childAchId, N'-') AS nvarchar(max))
    ),
    AncUp (AncId, Degree, Path) AS
    (
        SELECT i.[Ach2Id], i.[Degree], i.[Path]
        FROM [dbo].[CORAchToAch_Inheritance] i
        WHERE i.[Ach1Id] = @parentAchId AND i.[Direction] = 1 AND i.[Degree] > 0
        UNION
        SELECT @parentAchId, 0, CAST(CONCAT(N'-', @parentAchId, N'-') AS nvarchar(max))
    ),
    Paths (Ach1Id, Ach2Id, Degree, Path) AS
    (
        SELECT d.DesId, a.AncId, d.Degree + a.Degree + 1, CONCAT(d.Path, SUBSTRING(a.Path, 2, LEN(a.Path)))
        FROM DesUp d
        CROSS JOIN AncUp a
        WHERE EXISTS (SELECT 1 FROM [dbo].[CORAchToAch] l WHERE l.[ParentId] = @parentAchId AND l.[ChildId] = @childAchId)
          AND NOT EXISTS (SELECT 1 FROM DesUp x
                          WHERE CHARINDEX(CONCAT(N'-', x.DesId, N'-'), d.Path) > 0
                            AND CHARINDEX(CONCAT(N'-', x.DesId, N'-'), a.Path) > 0)
    )
    INSERT INTO [dbo].[CORAchToAch_Inheritance] ([Ach1Id], [Ach2Id], [Direction], [Degree], [Path])
    SELECT p.Ach1Id, p.Ach2Id, 1, p.Degree, p.Path
    FROM Paths p
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[CORAchToAch_Inheritance] i
                      WHERE i.[Ach1Id] = p.Ach1Id AND i.[Ach2Id] = p.Ach2Id AND i.[Direction] = 1 AND i.[Path] = p.Path);

    COMMIT TRANSACTION;
END

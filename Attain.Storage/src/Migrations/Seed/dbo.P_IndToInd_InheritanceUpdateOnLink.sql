-- Brings CORIndToInd_Inheritance up to date after the link @parentIndId -> @childIndId was added to
-- CORIndToInd as a Manager link (RoleId 5; see P_IndToInd_InheritanceRebuild for the rows). Every path that runs over the new link
-- is added: each ancestor of the parent (and the parent) down to each descendant of the child (and the
-- child) as a Below row, and the same path read upwards as an Above row. Rows already there are not
-- repeated, a path that would pass an individual twice is not made, and nothing is added when the link
-- is not in CORIndToInd. Both individuals get their Self row when they have none.
CREATE OR ALTER PROCEDURE [dbo].[P_IndToInd_InheritanceUpdateOnLink]
    @parentIndId int,
    @childIndId int
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    BEGIN TRANSACTION;

    INSERT INTO [dbo].[CORIndToInd_Inheritance] ([Ind1Id], [Ind2Id], [Direction], [Degree], [Path])
    SELECT a.[Id], a.[Id], 0, 0, CONCAT(N'-', a.[Id], N'-')
    FROM [dbo].[CORInd] a
    WHERE a.[Id] IN (@parentIndId, @childIndId)
      AND NOT EXISTS (SELECT 1 FROM [dbo].[CORIndToInd_Inheritance] i
                      WHERE i.[Ind1Id] = a.[Id] AND i.[Ind2Id] = a.[Id] AND i.[Degree] = 0);

    -- Below: (ancestor of the parent) -> parent -> child -> (descendant of the child)
    WITH Anc (AncId, Degree, Path) AS
    (
        SELECT i.[Ind1Id], i.[Degree], i.[Path]
        FROM [dbo].[CORIndToInd_Inheritance] i
        WHERE i.[Ind2Id] = @parentIndId AND i.[Direction] = 2 AND i.[Degree] > 0
        UNION
        SELECT @parentIndId, 0, CAST(CONCAT(N'-', @parentIndId, N'-') AS nvarchar(max))
    ),
    Des (DesId, Degree, Path) AS
    (
        SELECT i.[Ind2Id], i.[Degree], i.[Path]
        FROM [dbo].[CORIndToInd_Inheritance] i
        WHERE i.[Ind1Id] = @childIndId AND i.[Direction] = 2 AND i.[Degree] > 0
        UNION
        SELECT @childIndId, 0, CAST(CONCAT(N'-', @childIndId, N'-') AS nvarchar(max))
    ),
    Paths (Ind1Id, Ind2Id, Degree, Path) AS
    (
        SELECT a.AncId, d.DesId, a.Degree + d.Degree + 1, CONCAT(a.Path, SUBSTRING(d.Path, 2, LEN(d.Path)))
        FROM Anc a
        CROSS JOIN Des d
        WHERE EXISTS (SELECT 1 FROM [dbo].[CORIndToInd] l WHERE l.[RoleId] = 5 AND l.[ParentId] = @parentIndId AND l.[ChildId] = @childIndId)
          AND NOT EXISTS (SELECT 1 FROM Des x
                          WHERE CHARINDEX(CONCAT(N'-', x.DesId, N'-'), a.Path) > 0
                            AND CHARINDEX(CONCAT(N'-', x.DesId, N'-'), d.Path) > 0)
    )
    INSERT INTO [dbo].[CORIndToInd_Inheritance] ([Ind1Id], [Ind2Id], [Direction], [Degree], [Path])
    SELECT p.Ind1Id, p.Ind2Id, 2, p.Degree, p.Path
    FROM Paths p
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[CORIndToInd_Inheritance] i
                      WHERE i.[Ind1Id] = p.Ind1Id AND i.[Ind2Id] = p.Ind2Id AND i.[Direction] = 2 AND i.[Path] = p.Path);

    -- Above: (descendant of the child) -> child -> parent -> (ancestor of the parent)
    WITH DesUp (DesId, Degree, Path) AS
    (
        SELECT i.[Ind1Id], i.[Degree], i.[Path]
        FROM [dbo].[CORIndToInd_Inheritance] i
        WHERE i.[Ind2Id] = @childIndId AND i.[Direction] = 1 AND i.[Degree] > 0
        UNION
        SELECT @childIndId, 0, CAST(CONCAT(N'-', @childIndId, N'-') AS nvarchar(max))
    ),
    AncUp (AncId, Degree, Path) AS
    (
        SELECT i.[Ind2Id], i.[Degree], i.[Path]
        FROM [dbo].[CORIndToInd_Inheritance] i
        WHERE i.[Ind1Id] = @parentIndId AND i.[Direction] = 1 AND i.[Degree] > 0
        UNION
        SELECT @parentIndId, 0, CAST(CONCAT(N'-', @parentIndId, N'-') AS nvarchar(max))
    ),
    Paths (Ind1Id, Ind2Id, Degree, Path) AS
    (
        SELECT d.DesId, a.AncId, d.Degree + a.Degree + 1, CONCAT(d.Path, SUBSTRING(a.Path, 2, LEN(a.Path)))
        FROM DesUp d
        CROSS JOIN AncUp a
        WHERE EXISTS (SELECT 1 FROM [dbo].[CORIndToInd] l WHERE l.[RoleId] = 5 AND l.[ParentId] = @parentIndId AND l.[ChildId] = @childIndId)
          AND NOT EXISTS (SELECT 1 FROM DesUp x
                          WHERE CHARINDEX(CONCAT(N'-', x.DesId, N'-'), d.Path) > 0
                            AND CHARINDEX(CONCAT(N'-', x.DesId, N'-'), a.Path) > 0)
    )
    INSERT INTO [dbo].[CORIndToInd_Inheritance] ([Ind1Id], [Ind2Id], [Direction], [Degree], [Path])
    SELECT p.Ind1Id, p.Ind2Id, 1, p.Degree, p.Path
    FROM Paths p
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[CORIndToInd_Inheritance] i
                      WHERE i.[Ind1Id] = p.Ind1Id AND i.[Ind2Id] = p.Ind2Id AND i.[Direction] = 1 AND i.[Path] = p.Path);

    COMMIT TRANSACTION;
END

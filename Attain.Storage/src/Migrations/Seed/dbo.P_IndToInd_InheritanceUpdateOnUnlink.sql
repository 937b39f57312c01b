-- Brings CORIndToInd_Inheritance up to date after the link between @parentIndId and @childIndId was
-- removed from CORIndToInd as a Manager link (RoleId 5; see P_IndToInd_InheritanceRebuild for the rows): every path that runs over
-- that link is deleted, that is a Below row whose path holds '-parent-child-' and an Above row whose path
-- holds '-child-parent-'. The two ids are taken in either order, and a path is only deleted when its link
-- is really gone from CORIndToInd. Self rows stay.
CREATE OR ALTER PROCEDURE [dbo].[P_IndToInd_InheritanceUpdateOnUnlink]
    @parentIndId int,
    @childIndId int
AS
BEGIN
    SET NOCOUNT ON;

    DELETE FROM [dbo].[CORIndToInd_Inheritance]
    WHERE [Degree] > 0
      AND (
            (NOT EXISTS (SELECT 1 FROM [dbo].[CORIndToInd] l WHERE l.[RoleId] = 5 AND l.[ParentId] = @parentIndId AND l.[ChildId] = @childIndId)
             AND (([Direction] = 2 AND CHARINDEX(CONCAT(N'-', @parentIndId, N'-', @childIndId, N'-'), [Path]) > 0)
               OR ([Direction] = 1 AND CHARINDEX(CONCAT(N'-', @childIndId, N'-', @parentIndId, N'-'), [Path]) > 0)))
         OR (NOT EXISTS (SELECT 1 FROM [dbo].[CORIndToInd] l WHERE l.[RoleId] = 5 AND l.[ParentId] = @childIndId AND l.[ChildId] = @parentIndId)
             AND (([Direction] = 2 AND CHARINDEX(CONCAT(N'-', @childIndId, N'-', @parentIndId, N'-'), [Path]) > 0)
               OR ([Direction] = 1 AND CHARINDEX(CONCAT(N'-', @parentIndId, N'-', @childIndId, N'-'), [Path]) > 0)))
          );
END

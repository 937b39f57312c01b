-- Brings CORAchToAch_Inheritance up to date after the link between @parentAchId and @childAchId was
-- removed from CORAchToAch (see P_AchToAch_InheritanceRebuild for the rows): every path that runs over
-- that link is deleted, that is a Below row whose path holds '-parent-child-' and an Above row whose path
-- holds '-child-parent-'. The two ids are taken in either order, and a path is only deleted when its link
-- is really gone from CORAchToAch. Self rows stay.
CREATE OR ALTER PROCEDURE [dbo].[P_AchToAch_InheritanceUpdateOnUnlink]
    @parentAchId int,
    @childAchId int
AS
BEGIN
    SET NOCOUNT ON;

    DELETE FROM [dbo].[CORAchToAch_Inheritance]
    WHERE [Degree] > 0
      AND (
            (NOT EXISTS (SELECT 1 FROM [dbo].[CORAchToAch] l WHERE l.[ParentId] = @parentAchId AND l.[ChildId] = @childAchId)
             AND (([Direction] = 2 AND CHARINDEX(CONCAT(N'-', @parentAchId, N'-', @childAchId, N'-'), [Path]) > 0)
               OR ([Direction] = 1 AND CHARINDEX(CONCAT(N'-', @childAchId, N'-', @parentAchId, N'-'), [Path]) > 0)))
         OR (NOT EXISTS (SELECT 1 FROM [dbo].[CORAchToAch] l WHERE l.[ParentId] = @childAchId AND l.[ChildId] = @parentAchId)
             AND (([Direction] = 2 AND CHARINDEX(CONCAT(N'-', @childAchId, N'-', @parentAchId, N'-'), [Path]) > 0)
               OR ([Direction] = 1 AND CHARINDEX(CONCAT(N'-', @parentAchId, N'-', @childAchId, N'-'), [Path]) > 0)))
          );
END

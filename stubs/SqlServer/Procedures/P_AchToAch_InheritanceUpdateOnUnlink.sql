-- parameters: @parentAchId, @childAchId
-- Stand-in for the SQL Server procedure dbo.P_AchToAch_InheritanceUpdateOnUnlink (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_AchToAch_InheritanceUpdateOnUnlink.sql): the same work in SQLite.
-- After the link between @parentAchId and @childAchId was removed from CORAchToAch, deletes every path
-- over it from CORAchToAch_Inheritance (a Below row holding '-parent-child-', an Above row holding
-- '-child-parent-'). The ids are taken in either order; a path goes only when its link is really gone.
DELETE FROM CORAchToAch_Inheritance
WHERE Degree > 0
  AND (
        (NOT EXISTS (SELECT 1 FROM CORAchToAch l WHERE l.ParentId = @parentAchId AND l.ChildId = @childAchId)
         AND ((Direction = 2 AND instr(Path, '-' || @parentAchId || '-' || @childAchId || '-') > 0)
           OR (Direction = 1 AND instr(Path, '-' || @childAchId || '-' || @parentAchId || '-') > 0)))
     OR (NOT EXISTS (SELECT 1 FROM CORAchToAch l WHERE l.ParentId = @childAchId AND l.ChildId = @parentAchId)
         AND ((Direction = 2 AND instr(Path, '-' || @childAchId || '-' || @parentAchId || '-') > 0)
           OR (Direction = 1 AND instr(Path, '-' || @parentAchId || '-' || @childAchId || '-') > 0)))
      );

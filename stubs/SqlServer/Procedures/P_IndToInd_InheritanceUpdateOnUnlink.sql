-- parameters: @parentIndId, @childIndId
-- Stand-in for the SQL Server procedure dbo.P_IndToInd_InheritanceUpdateOnUnlink (the T-SQL is
-- Attain.Storage/src/Migrations/Seed/dbo.P_IndToInd_InheritanceUpdateOnUnlink.sql): the same work in SQLite.
-- After the link between @parentIndId and @childIndId was removed from CORIndToInd (Manager links, RoleId 5), deletes every path
-- over it from CORIndToInd_Inheritance (a Below row holding '-parent-child-', an Above row holding
-- '-child-parent-'). The ids are taken in either order; a path goes only when its link is really gone.
DELETE FROM CORIndToInd_Inheritance
WHERE Degree > 0
  AND (
        (NOT EXISTS (SELECT 1 FROM CORIndToInd l WHERE l.RoleId = 5 AND l.ParentId = @parentIndId AND l.ChildId = @childIndId)
         AND ((Direction = 2 AND instr(Path, '-' || @parentIndId || '-' || @childIndId || '-') > 0)
           OR (Direction = 1 AND instr(Path, '-' || @childIndId || '-' || @parentIndId || '-') > 0)))
     OR (NOT EXISTS (SELECT 1 FROM CORIndToInd l WHERE l.RoleId = 5 AND l.ParentId = @childIndId AND l.ChildId = @parentIndId)
         AND ((Direction = 2 AND instr(Path, '-' || @childIndId || '-' || @parentIndId || '-') > 0)
           OR (Direction = 1 AND instr(Path, '-' || @parentIndId || '-' || @childIndId || '-') > 0)))
      );

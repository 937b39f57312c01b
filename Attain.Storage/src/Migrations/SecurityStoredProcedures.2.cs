/*
 * Creates the security stored procedures by climbing from the running assembly's folder to the
 * first ancestor holding Attain.sln, then reading two SQL scripts under Storage/Security/SQL
 * there. The full text of each script goes to migrationBuilder.Sql. The scripts must exist on disk
 * beside the solution file wherever the migration runs.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260721180948_SecurityStoredProcedures")]
    public partial class SecurityStoredProcedures : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Starts at AppContext.BaseDirectory itself and stops at the nearest folder containing
            // Attain.sln; Parent becomes null past the filesystem root, which ends the loop.
            static string BaseDirectory()
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(AppContext.BaseDirectory);

                while (directoryInfo != null)
                {
                    if (File.Exists(Path.Combine(directoryInfo.FullName, "Attain.sln")))
                    {
                        return directoryInfo.FullName;
                    }

                    directoryInfo = directoryInfo.Parent;
                }

                // Reached only when no ancestor holds the solution file, so the migration fails
                // before any SQL is queued.
                throw new Exception("Unable to locate the Attain solution root.");
            }

            string baseDirectory = BaseDirectory();

            string RootCommands = Path.Combine(
                baseDirectory,
                "Storage",
                "Security",
                "SQL",
                "commands.sql");

            string RootCommands2 = Path.Combine(
                baseDirectory,
                "Storage",
                "Security",
                "SQL",
                "commands2.sql");

            // Base directory == the root of Attain source code we will prepend the /Storage/Security/SQL to it to get the path of the SQL file
            migrationBuilder.Sql(File.ReadAllText(RootCommands));
            // Queued after commands.sql, and migration operations run in the order they are added;
            // File.ReadAllText throws if either file is missing.
            migrationBuilder.Sql(File.ReadAllText(RootCommands2));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(
@"DROP PROCEDURE IF EXISTS [dbo].[P_IndToInd_InheritanceUpdateOnUnlink];
DROP PROCEDURE IF EXISTS [dbo].[P_IndToInd_InheritanceUpdateOnLink];
DROP PROCEDURE IF EXISTS [dbo].[P_IndToInd_InheritanceRebuild];
DROP PROCEDURE IF EXISTS [dbo].[P_AchToAch_InheritanceUpdateOnUnlink];
DROP PROCEDURE IF EXISTS [dbo].[P_AchToAch_InheritanceUpdateOnLink];
DROP PROCEDURE IF EXISTS [dbo].[P_AchToAch_InheritanceRebuild];");
        }
    }
}

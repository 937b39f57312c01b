/*
 * Entity Framework Core migration that removes the DefaultLayout column from the Settings table of
 * the AttainDbContext database; its Migration id orders and records it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260722080847_RemoveDefaultLayoutSetting")]
    public partial class RemoveDefaultLayoutSetting : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) { }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column also discards every value stored in it.
            migrationBuilder.DropColumn(
                name: "DefaultLayout",
                table: "Settings");
        }
    }
}

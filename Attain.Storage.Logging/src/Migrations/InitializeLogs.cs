// The initial migration of LogsDbContext, scaffolded by EF Core from the log mappings.
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Storage.Logging.Migrations
{
    /// <inheritdoc />
    public partial class InitializeLogs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SYSAppUsage keeps Layer, Component, Method and Performance beside the request
            // columns that all three tables share (RemoteAddress, UserAgent, Time, AccountId,
            // ProxyId, CorrelationId). It is the only one of the three with a CreatedAt column
            // next to Time, and its Id is an identity column starting at 1 and stepping by 1.
            migrationBuilder.CreateTable(
                name: "SYSAppUsage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Layer = table.Column<int>(type: "int", nullable: false),
                    Component = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Method = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Performance = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    RemoteAddress = table.Column<string>(type: "nvarchar(45)", maxLength: 45, nullable: false),
                    UserAgent = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    CorrelationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
                },
                constraints: table =>
                {
                    // Id alone is the key; no index or foreign key is declared, so AccountId,
                    // ProxyId and CorrelationId are plain values the database does not check.
                    table.PrimaryKey("PK_SYSAppUsage", x => x.Id);
                });

            // SYSWebLog stores a required Level of up to 256 characters and a required Message in
            // place of the usage columns; Id again counts up from 1 by identity.
            migrationBuilder.CreateTable(
                name: "SYSWebLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Level = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    RemoteAddress = table.Column<string>(type: "nvarchar(45)", maxLength: 45, nullable: false),
                    UserAgent = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    CorrelationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
                },
                constraints: table =>
                {
                    // As with the other two tables, the primary key on Id is the only constraint.
                    table.PrimaryKey("PK_SYSWebLog", x => x.Id);
                });

            // SYSWebUsage repeats the usage columns of SYSAppUsage without CreatedAt and adds a
            // nullable Params text. RemoteAddress stays at 45 characters, the length of the
            // longest textual IPv6 address, and UserAgent stays at 1024.
            migrationBuilder.CreateTable(
                name: "SYSWebUsage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Layer = table.Column<int>(type: "int", nullable: false),
                    Component = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Method = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Performance = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Params = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RemoteAddress = table.Column<string>(type: "nvarchar(45)", maxLength: 45, nullable: false),
                    UserAgent = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    CorrelationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
                },
                constraints: table =>
                {
                    // Keyed on the identity Id only, with no link to the other log tables.
                    table.PrimaryKey("PK_SYSWebUsage", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops exactly the three tables Up creates, along with all their rows; since
            // none references another, the order of the drops does not matter.
            migrationBuilder.DropTable(
                name: "SYSAppUsage");

            migrationBuilder.DropTable(
                name: "SYSWebLog");

            // This is the last drop; after it none of this migration's tables remain.
            migrationBuilder.DropTable(
                name: "SYSWebUsage");
        }
    }
}

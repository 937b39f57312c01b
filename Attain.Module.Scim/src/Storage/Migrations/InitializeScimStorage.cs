/*
 * Builds the SCIM module's SQL Server schema for ScimMigrationsDbContext. Up creates four tables:
 * provisioned users, a history table of user snapshots, recorded requests, and the log lines of
 * each request. It then adds a unique filtered index on the user identifier and an index on the
 * log's foreign key. EXTScimLog is the only table with a foreign key, and it points to
 * EXTScimRequest, so the request table must exist first. Down drops all four tables, removing the
 * log before the request it references.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Scim.Storage.Migrations
{
    /// <summary>
    /// Creates the tables of the SCIM module (<see cref="ScimMigrationsDbContext"/>): the provisioned
    /// users and their history, the SCIM requests and their log lines.
    /// </summary>
    [DbContext(typeof(ScimMigrationsDbContext))]
    [Migration("20260521004400_InitializeScimStorage")]
    public partial class InitializeScimStorage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is an identity column starting at 1 and rising by 1. Identifier is the only
            // length-limited text column, nvarchar(68), because SQL Server cannot use an
            // nvarchar(max) column as an index key, and the unique index below needs one.
            // RowVersion is a rowversion column that SQL Server itself changes on every write.
            migrationBuilder.CreateTable(
                name: "EXTScimUser",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Identifier = table.Column<string>(type: "nvarchar(68)", maxLength: 68, nullable: true),
                    UserName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    ExternalIdentifier = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DisplayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FormattedName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FamilyName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GivenName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NamePrefix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NameSuffix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ElectronicMailAddresses = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Department = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Manager = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The user's own identity Id is the key.
                    table.PrimaryKey("PK_EXTScimUser", x => x.Id);
                });

            // This table copies the user columns and adds ChangeType and Hidden. It has its own
            // identity key, so one user Id can appear on many rows. Identifier here is
            // nvarchar(max) with no index, so repeated values are allowed, and Active is nullable
            // even though it is not null in EXTScimUser.
            migrationBuilder.CreateTable(
                name: "EXTScimUser_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Identifier = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UserName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: true),
                    ExternalIdentifier = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DisplayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FormattedName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FamilyName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GivenName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NamePrefix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NameSuffix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ElectronicMailAddresses = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Department = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Manager = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is HistoryId, not Id, so several rows for the same user can coexist.
                    // No foreign key ties Id back to EXTScimUser.
                    table.PrimaryKey("PK_EXTScimUser_History", x => x.HistoryId);
                });

            // Every column except the identity key is plain non-nullable data, matching the
            // IsRequired calls in EXTScimRequestMapping. Size and TotalTime are float, which is
            // double on the C# side.
            migrationBuilder.CreateTable(
                name: "EXTScimRequest",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Uri = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Size = table.Column<double>(type: "float", nullable: false),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Source = table.Column<int>(type: "int", nullable: false),
                    TotalRecords = table.Column<int>(type: "int", nullable: false),
                    RecordErrors = table.Column<int>(type: "int", nullable: false),
                    ValidationErrors = table.Column<int>(type: "int", nullable: false),
                    TotalTime = table.Column<double>(type: "float", nullable: false),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Requests are keyed by their identity Id, which EXTScimLog.RequestId refers
                    // to.
                    table.PrimaryKey("PK_EXTScimRequest", x => x.Id);
                });

            // This table comes after EXTScimRequest because of the foreign key below.
            // RecordNumber, ErrorCode and JsonData are nullable, so a log line can exist without
            // them. Kind, Message and Time are required, as the mapping also states.
            migrationBuilder.CreateTable(
                name: "EXTScimLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RequestId = table.Column<int>(type: "int", nullable: false),
                    RecordNumber = table.Column<int>(type: "int", nullable: true),
                    Kind = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ErrorCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false),
                    JsonData = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Log lines are keyed by their own identity Id.
                    table.PrimaryKey("PK_EXTScimLog", x => x.Id);
                    // Restrict makes SQL Server reject deleting a request row while any log line
                    // still carries its Id. The log lines must be deleted first, as
                    // EXTScimLogMapping's DeleteBehavior.Restrict also expects.
                    table.ForeignKey(
                        name: "FK_EXTScimLog_EXTScimRequest_RequestId",
                        column: x => x.RequestId,
                        principalTable: "EXTScimRequest",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The filter limits uniqueness to rows whose Identifier is not null. For example, any
            // number of users may have a null Identifier, but a second user with an Identifier
            // already in use fails the insert.
            migrationBuilder.CreateIndex(
                name: "IX_ResourceIdentifier",
                table: "EXTScimUser",
                column: "Identifier",
                unique: true,
                filter: "[Identifier] IS NOT NULL");

            // This non-unique index lets queries find all log lines of one request by RequestId.
            // SQL Server also uses it when checking the Restrict rule as a request is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_EXTScimLog_RequestId",
                table: "EXTScimLog",
                column: "RequestId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The log goes first, because its foreign key would otherwise block dropping
            // EXTScimRequest.
            migrationBuilder.DropTable(
                name: "EXTScimLog");

            // The history table has no constraints to other tables, so its place in this order is
            // free.
            migrationBuilder.DropTable(
                name: "EXTScimUser_History");

            // The request table can be dropped now that no log table references it.
            migrationBuilder.DropTable(
                name: "EXTScimRequest");

            // The user table has no foreign keys and goes last, along with its unique index.
            migrationBuilder.DropTable(
                name: "EXTScimUser");
        }
    }
}

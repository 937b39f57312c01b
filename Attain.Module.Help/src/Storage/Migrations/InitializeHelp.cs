/*
 * Builds the Help schema in a single Up step: the __UpdateHistory table, seven _History tables,
 * and the live CORHelp, HelpCategory, HelpResource, HelpResourceData, HelpTag, HelpVersion and
 * CORHelpToTag tables, followed by indexes on their foreign keys. Tables are created in dependency
 * order, so each principal table exists before any table whose foreign key points at it. Each
 * history table repeats the columns of its live table and adds its own identity HistoryId key plus
 * ChangeType and Hidden. History tables carry no foreign keys, so their rows stand apart from the
 * live rows. Every table gets an int identity key, and every table except __UpdateHistory also
 * gets a SQL Server rowversion column.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Help.Storage.Migrations
{
    /// <summary>
    /// Creates the tables of the Help database (<see cref="HelpDbContext"/>); the Down that drops
    /// them is in InitializeHelp.Designer.cs.
    /// </summary>
    public partial class InitializeHelp : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The "1, 1" identity annotation makes SQL Server number Id from 1 in steps of 1, so
            // inserts must leave Id unset. Unlike every other table here, __UpdateHistory has no
            // Created/Modified columns, no Version and no rowversion, and its three value columns
            // are all non-null.
            migrationBuilder.CreateTable(
                name: "__UpdateHistory",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UpdateVersion = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdateControlColumn = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    // The constraint name is "PK_" followed by the table name, which itself starts
                    // with two underscores, giving three in a row.
                    table.PrimaryKey("PK___UpdateHistory", x => x.Id);
                });

            // CORHelp_History is created before CORHelp and declares no foreign key. Its
            // ParentArticleId, CategoryId and AttainVersionId therefore keep their values even
            // when the rows they named no longer exist.
            migrationBuilder.CreateTable(
                name: "CORHelp_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Slug = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    ParentArticleId = table.Column<int>(type: "int", nullable: true),
                    CategoryId = table.Column<int>(type: "int", nullable: true),
                    AttainVersionId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is HistoryId, not Id, so the same article Id may appear in any
                    // number of history rows; nothing here constrains Id.
                    table.PrimaryKey("PK_CORHelp_History", x => x.HistoryId);
                });

            // CORHelpToTag_History lists Id last, after RowVersion, while the live link table
            // lists it first. EF reads columns by name, so this order has no effect on mapping.
            migrationBuilder.CreateTable(
                name: "CORHelpToTag_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    HelpId = table.Column<int>(type: "int", nullable: false),
                    TagId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // No unique index covers HelpId and TagId here, unlike the live link table, so
                    // the same pair can be stored repeatedly.
                    table.PrimaryKey("PK_CORHelpToTag_History", x => x.HistoryId);
                });

            // HelpCategory is the principal for both CORHelp.CategoryId and
            // HelpResource.CategoryId, so it must exist before those two tables are created
            // further down. Special and Description are both non-null.
            migrationBuilder.CreateTable(
                name: "HelpCategory",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Slug = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Special = table.Column<bool>(type: "bit", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Title and Slug are capped at 256 characters by their nvarchar(256) type. No
                    // index is placed on Slug, so two categories may share one.
                    table.PrimaryKey("PK_HelpCategory", x => x.Id);
                });

            // Mirrors HelpCategory column for column, then adds ChangeType and Hidden; these two
            // columns exist only in the history tables.
            migrationBuilder.CreateTable(
                name: "HelpCategory_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Slug = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Special = table.Column<bool>(type: "bit", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // As in every history table, Id is an ordinary non-unique column, and only
                    // HistoryId identifies a row.
                    table.PrimaryKey("PK_HelpCategory_History", x => x.HistoryId);
                });

            // HelpResource_History keeps DataId, ResourceDataId, CategoryId and AttainVersionId as
            // plain columns without foreign keys, so its inserts do not depend on what the live
            // tables hold.
            migrationBuilder.CreateTable(
                name: "HelpResource_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Size = table.Column<long>(type: "bigint", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Link = table.Column<string>(type: "nvarchar(2048)", maxLength: 2048, nullable: false),
                    DataId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ResourceDataId = table.Column<int>(type: "int", nullable: true),
                    CategoryId = table.Column<int>(type: "int", nullable: true),
                    AttainVersionId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is HistoryId; a resource Id can repeat across rows.
                    table.PrimaryKey("PK_HelpResource_History", x => x.HistoryId);
                });

            // HelpResourceData stores a byte array in its varbinary(max) Data column. It must
            // precede HelpResource, whose nullable ResourceDataId points at it.
            migrationBuilder.CreateTable(
                name: "HelpResourceData",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Data = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // This Id is what HelpResource.ResourceDataId refers to. No delete action is
                    // configured, so a data row cannot be deleted while a resource still points at
                    // it.
                    table.PrimaryKey("PK_HelpResourceData", x => x.Id);
                });

            // Has its own varbinary(max) Data column, so any bytes written here are stored
            // separately from those in HelpResourceData.
            migrationBuilder.CreateTable(
                name: "HelpResourceData_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Data = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is HistoryId; the Id column may repeat.
                    table.PrimaryKey("PK_HelpResourceData_History", x => x.HistoryId);
                });

            // HelpTag is the principal of CORHelpToTag.TagId and is therefore created before that
            // link table.
            migrationBuilder.CreateTable(
                name: "HelpTag",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Slug = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Title and Slug are capped at 256 characters, and neither has a unique index.
                    table.PrimaryKey("PK_HelpTag", x => x.Id);
                });

            // Same columns as HelpTag, plus HistoryId, ChangeType and Hidden.
            migrationBuilder.CreateTable(
                name: "HelpTag_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Slug = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is HistoryId, so a tag Id can appear in many rows.
                    table.PrimaryKey("PK_HelpTag_History", x => x.HistoryId);
                });

            // HelpVersion holds one AttainVersion string of up to 256 characters per row. Both
            // CORHelp and HelpResource point at its Id through AttainVersionId, so it is created
            // before either. Its int Version column is the one every table except __UpdateHistory
            // carries, and it is separate from AttainVersion.
            migrationBuilder.CreateTable(
                name: "HelpVersion",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AttainVersion = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // This Id is the target of both AttainVersionId foreign keys below.
                    table.PrimaryKey("PK_HelpVersion", x => x.Id);
                });

            // Same columns as HelpVersion, plus HistoryId, ChangeType and Hidden.
            migrationBuilder.CreateTable(
                name: "HelpVersion_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AttainVersion = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is HistoryId; the version Id may repeat.
                    table.PrimaryKey("PK_HelpVersion_History", x => x.HistoryId);
                });

            // CORHelp is created only after HelpCategory and HelpVersion, because two of its three
            // foreign keys point at them. The third points back at CORHelp itself, which its own
            // CREATE statement can declare. Content is nvarchar(max) and Order is a non-null int.
            migrationBuilder.CreateTable(
                name: "CORHelp",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Slug = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    ParentArticleId = table.Column<int>(type: "int", nullable: true),
                    CategoryId = table.Column<int>(type: "int", nullable: true),
                    AttainVersionId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The primary key on Id is also the principal column of the self-reference
                    // declared next.
                    table.PrimaryKey("PK_CORHelp", x => x.Id);
                    // ParentArticleId is a nullable self-reference: null means the article has no
                    // parent, and any value must match an existing CORHelp.Id. For example,
                    // article 7 with ParentArticleId 3 requires row 3 to exist. With no onDelete
                    // argument, the action is NoAction, so a parent cannot be deleted while
                    // children reference it. The constraint does not stop two rows from naming
                    // each other as parent.
                    table.ForeignKey(
                        name: "FK_CORHelp_CORHelp_ParentArticleId",
                        column: x => x.ParentArticleId,
                        principalTable: "CORHelp",
                        principalColumn: "Id");
                    // CategoryId may be null. When it is set, it must name an existing
                    // HelpCategory row, and that category cannot be deleted while any article
                    // refers to it.
                    table.ForeignKey(
                        name: "FK_CORHelp_HelpCategory_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "HelpCategory",
                        principalColumn: "Id");
                    // AttainVersionId follows the same rules against HelpVersion: optional, must
                    // match an existing Id, and blocks deleting a referenced version.
                    table.ForeignKey(
                        name: "FK_CORHelp_HelpVersion_AttainVersionId",
                        column: x => x.AttainVersionId,
                        principalTable: "HelpVersion",
                        principalColumn: "Id");
                });

            // HelpResource depends on HelpCategory, HelpResourceData and HelpVersion, so it comes
            // after all three. Besides the nullable ResourceDataId foreign key, it has a non-null
            // DataId uniqueidentifier that no constraint ties to any table. Size is bigint, so it
            // can hold values beyond the int range, and Link allows up to 2048 characters.
            migrationBuilder.CreateTable(
                name: "HelpResource",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Size = table.Column<long>(type: "bigint", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Link = table.Column<string>(type: "nvarchar(2048)", maxLength: 2048, nullable: false),
                    DataId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ResourceDataId = table.Column<int>(type: "int", nullable: true),
                    CategoryId = table.Column<int>(type: "int", nullable: true),
                    AttainVersionId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The primary key on the identity Id.
                    table.PrimaryKey("PK_HelpResource", x => x.Id);
                    // CategoryId is optional; when set, it must match a HelpCategory row, which
                    // then cannot be deleted.
                    table.ForeignKey(
                        name: "FK_HelpResource_HelpCategory_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "HelpCategory",
                        principalColumn: "Id");
                    // ResourceDataId is optional, so a resource can exist without a
                    // HelpResourceData row. This key is separate from DataId.
                    table.ForeignKey(
                        name: "FK_HelpResource_HelpResourceData_ResourceDataId",
                        column: x => x.ResourceDataId,
                        principalTable: "HelpResourceData",
                        principalColumn: "Id");
                    // AttainVersionId is optional and must match a HelpVersion row when it is set.
                    table.ForeignKey(
                        name: "FK_HelpResource_HelpVersion_AttainVersionId",
                        column: x => x.AttainVersionId,
                        principalTable: "HelpVersion",
                        principalColumn: "Id");
                });

            // CORHelpToTag links an article to a tag through non-null HelpId and TagId, with its
            // own identity Id as key. It comes last because its two foreign keys need CORHelp and
            // HelpTag in place.
            migrationBuilder.CreateTable(
                name: "CORHelpToTag",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    HelpId = table.Column<int>(type: "int", nullable: false),
                    TagId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is Id, not the pair; uniqueness of the pair comes from
                    // IX_HelpToTagLink below.
                    table.PrimaryKey("PK_CORHelpToTag", x => x.Id);
                    // Every link must name an existing article, and an article cannot be deleted
                    // until its links are removed.
                    table.ForeignKey(
                        name: "FK_CORHelpToTag_CORHelp_HelpId",
                        column: x => x.HelpId,
                        principalTable: "CORHelp",
                        principalColumn: "Id");
                    // Every link must name an existing tag, and a tag in use cannot be deleted.
                    table.ForeignKey(
                        name: "FK_CORHelpToTag_HelpTag_TagId",
                        column: x => x.TagId,
                        principalTable: "HelpTag",
                        principalColumn: "Id");
                });

            // Indexes are created only after all tables exist. This index and the next two cover
            // each CORHelp foreign key column, so lookups by version, category or parent can seek
            // instead of scan.
            migrationBuilder.CreateIndex(
                name: "IX_CORHelp_AttainVersionId",
                table: "CORHelp",
                column: "AttainVersionId");

            // Non-unique, since many articles can share one category.
            migrationBuilder.CreateIndex(
                name: "IX_CORHelp_CategoryId",
                table: "CORHelp",
                column: "CategoryId");

            // Non-unique index on ParentArticleId, used for finding an article's children by
            // parent Id.
            migrationBuilder.CreateIndex(
                name: "IX_CORHelp_ParentArticleId",
                table: "CORHelp",
                column: "ParentArticleId");

            // Only TagId gets a single-column index. HelpId needs none of its own, because it
            // leads the composite IX_HelpToTagLink below, which can serve lookups by HelpId.
            migrationBuilder.CreateIndex(
                name: "IX_CORHelpToTag_TagId",
                table: "CORHelpToTag",
                column: "TagId");

            // Unique over (HelpId, TagId), so each tag links to an article at most once. Inserting
            // (5, 2) when (5, 2) already exists fails, while (5, 3) and (6, 2) are accepted.
            migrationBuilder.CreateIndex(
                name: "IX_HelpToTagLink",
                table: "CORHelpToTag",
                columns: new[] { "HelpId", "TagId" },
                unique: true);

            // The AttainVersionId index for HelpResource, matching the one on CORHelp.
            migrationBuilder.CreateIndex(
                name: "IX_HelpResource_AttainVersionId",
                table: "HelpResource",
                column: "AttainVersionId");

            // The CategoryId index for HelpResource; rows with a null category are included.
            migrationBuilder.CreateIndex(
                name: "IX_HelpResource_CategoryId",
                table: "HelpResource",
                column: "CategoryId");

            // Non-unique, so several resources may point at the same HelpResourceData row; nothing
            // here restricts that.
            migrationBuilder.CreateIndex(
                name: "IX_HelpResource_ResourceDataId",
                table: "HelpResource",
                column: "ResourceDataId");
        }
    }
}

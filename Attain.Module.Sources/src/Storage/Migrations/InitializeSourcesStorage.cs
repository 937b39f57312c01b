/*
 * Builds the first Sources schema on SQL Server. It holds reference tables of authorities and
 * source types, and a source table that points at both. Tables hang off each source: artifacts
 * with their extracted text and chunks, index state, summaries, Ach links, status transitions and
 * access logs. There is also a change event table, and history tables with the columns of several
 * of these. Up creates every principal table before any foreign key names it, then adds all
 * indexes; Down drops each table only after the tables that reference it. Every table carries the
 * same audit columns, a Version int and a RowVersion timestamp that SQL Server changes on each
 * write.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Sources.Storage.Migrations
{
    public partial class InitializeSourcesStorage : Migration
    {
        // Creates the tables that Down drops, as the current mappings shape them.
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Authorities are reference rows: Title and InternalRef are required, Rank is a
            // required int that the index below sorts on, and Description may be null. Id is an
            // identity from 1 in steps of 1, so the server assigns keys and an insert does not
            // supply them.
            migrationBuilder.CreateTable(
                name: "REFSourceAuthority",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Rank = table.Column<int>(type: "int", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    // SOUSource.AuthorityLevelId refers to this key through a restricting foreign
                    // key, so an authority cannot be deleted while any source points at it.
                    table.PrimaryKey("PK_REFSourceAuthority", x => x.Id);
                });

            // The history copy keeps Id as a plain required int next to its own identity
            // HistoryId, so one authority can appear in many history rows. Its copied columns are
            // nullable, and it adds required ChangeType and Hidden columns. It has no foreign
            // keys, so its rows survive the deletion of the authority.
            migrationBuilder.CreateTable(
                name: "REFSourceAuthority_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Rank = table.Column<int>(type: "int", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    // Keying on HistoryId lets rows with a repeated Id coexist, which a key on Id
                    // would forbid.
                    table.PrimaryKey("PK_REFSourceAuthority_History", x => x.HistoryId);
                });

            // Source types have the shape of authorities, except that an Order int takes the place
            // of Rank. Order and Active together feed the (Active, Order) index below.
            migrationBuilder.CreateTable(
                name: "REFSourceType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    // SOUSource.SourceTypeId refers to this key with a restricting foreign key, so
                    // a type in use cannot be deleted.
                    table.PrimaryKey("PK_REFSourceType", x => x.Id);
                });

            // Holds REFSourceType's columns as nullable copies, with a non-key Id, required
            // ChangeType and Hidden, and no foreign keys, keyed like the authority history by its
            // own identity.
            migrationBuilder.CreateTable(
                name: "REFSourceType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: true),
                    Order = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSourceType_History", x => x.HistoryId);
                });

            // Change events hold no foreign keys: EntityType is a string of up to 50 characters
            // and EntityId an int. One table can therefore record events for any kind of entity,
            // and deleting that entity leaves its events in place. IsProcessed is required while
            // ProcessedAt may be null, and the schema does not tie the two together.
            migrationBuilder.CreateTable(
                name: "SOUChangeEvent",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EntityId = table.Column<int>(type: "int", nullable: false),
                    ActorId = table.Column<int>(type: "int", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Scope = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    Details = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsProcessed = table.Column<bool>(type: "bit", nullable: false),
                    ProcessedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EventType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    EntityType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Category = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    // The event key is an ordinary identity; events are found mostly through the
                    // type, flag and time indexes below.
                    table.PrimaryKey("PK_SOUChangeEvent", x => x.Id);
                });

            // Holds SOUSource's columns; SourceTypeId, StatusId and AuthorityLevelId become
            // nullable and carry no foreign keys. A history row can therefore still name a type or
            // authority that was deleted after its sources were gone.
            migrationBuilder.CreateTable(
                name: "SOUSource_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                    SourceTypeId = table.Column<int>(type: "int", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: true),
                    AuthorityLevelId = table.Column<int>(type: "int", nullable: true),
                    AcceptedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AcceptedBy = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUSource_History", x => x.HistoryId);
                });

            // Holds SOUSourceSummary's columns with every copied column nullable, SourceId
            // included, and with no foreign key. Rows stay in place after a source's summaries are
            // cascaded away.
            migrationBuilder.CreateTable(
                name: "SOUSourceSummary_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    SourceId = table.Column<int>(type: "int", nullable: true),
                    SummaryType = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                    SummaryText = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: true),
                    GeneratedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    GeneratedBy = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    SourceStatusAtGen = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUSourceSummary_History", x => x.HistoryId);
                });

            // Holds SOUSourceToAch's columns: SourceId, AchId, LinkType and Notes are nullable
            // copies, and Id is a required plain int. The indexes on Id and SourceId below find
            // one link's versions either way.
            migrationBuilder.CreateTable(
                name: "SOUSourceToAch_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SourceId = table.Column<int>(type: "int", nullable: true),
                    AchId = table.Column<int>(type: "int", nullable: true),
                    LinkType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Notes = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUSourceToAch_History", x => x.HistoryId);
                });

            // Holds SOUStateTransitionLog's columns, with nullable copies of SourceId, both status
            // ids, TransitionType, ActorId and TransitionedAt, so partly filled history rows are
            // accepted.
            migrationBuilder.CreateTable(
                name: "SOUStateTransitionLog_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    SourceId = table.Column<int>(type: "int", nullable: true),
                    PreviousStatusId = table.Column<int>(type: "int", nullable: true),
                    NewStatusId = table.Column<int>(type: "int", nullable: true),
                    TransitionType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    ActorId = table.Column<int>(type: "int", nullable: true),
                    TransitionedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Reason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    ValidationResultJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUStateTransitionLog_History", x => x.HistoryId);
                });

            // Title, SourceTypeId, StatusId and AuthorityLevelId are required. AcceptedAt and
            // AcceptedBy are nullable and unchecked, so a row may hold one without the other.
            // StatusId gets an index below but no foreign key, so any int is accepted there.
            migrationBuilder.CreateTable(
                name: "SOUSource",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                    SourceTypeId = table.Column<int>(type: "int", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    AuthorityLevelId = table.Column<int>(type: "int", nullable: false),
                    AcceptedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AcceptedBy = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    // Five tables cascade from this key directly: SOUArtifact, SOUIndexState,
                    // SOUSourceSummary, SOUSourceToAch and SOUStateTransitionLog. SOUArtifact
                    // passes a delete on to access logs, texts and chunks, so deleting one source
                    // removes all of them. History tables and change events are untouched.
                    table.PrimaryKey("PK_SOUSource", x => x.Id);
                    // Restrict makes deleting an authority fail while any source still uses it,
                    // rather than removing those sources.
                    table.ForeignKey(
                        name: "FK_SOUSource_REFSourceAuthority_AuthorityLevelId",
                        column: x => x.AuthorityLevelId,
                        principalTable: "REFSourceAuthority",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The same rule holds for source types: a type referenced by a source cannot
                    // be deleted until every such source points elsewhere or is deleted.
                    table.ForeignKey(
                        name: "FK_SOUSource_REFSourceType_SourceTypeId",
                        column: x => x.SourceTypeId,
                        principalTable: "REFSourceType",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each artifact belongs to one source. OriginalUri is nullable and up to 2048
            // characters, while StoragePath, ContentHash, ContentType, HashAlgorithm and
            // UploadMethod are required. FileSize is a bigint, so sizes above the int limit of
            // 2,147,483,647 bytes (about 2 GiB) fit.
            migrationBuilder.CreateTable(
                name: "SOUArtifact",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    ArtifactType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    OriginalUri = table.Column<string>(type: "nvarchar(2048)", maxLength: 2048, nullable: true),
                    StoragePath = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: false),
                    ContentHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    ContentType = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    FileSize = table.Column<long>(type: "bigint", nullable: false),
                    RetrievedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    HashAlgorithm = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    UploadMethod = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUArtifact", x => x.Id);
                    // Cascade ties an artifact's lifetime to its source and in turn drives the
                    // deletes of its access logs and text.
                    table.ForeignKey(
                        name: "FK_SOUArtifact_SOUSource_SourceId",
                        column: x => x.SourceId,
                        principalTable: "SOUSource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Index state has no identity column: SourceId is both key and foreign key. Each
            // source therefore has at most one row, holding required Chunked, Embedded and Indexed
            // flags plus an optional LastCheckedAt.
            migrationBuilder.CreateTable(
                name: "SOUIndexState",
                columns: table => new
                {
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    Chunked = table.Column<bool>(type: "bit", nullable: false),
                    Embedded = table.Column<bool>(type: "bit", nullable: false),
                    Indexed = table.Column<bool>(type: "bit", nullable: false),
                    LastCheckedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    // Because the key is SourceId, inserting a second row for the same source
                    // fails; the existing row has to be updated instead.
                    table.PrimaryKey("PK_SOUIndexState", x => x.SourceId);
                    // Deleting a source deletes its index-state row with it.
                    table.ForeignKey(
                        name: "FK_SOUIndexState_SOUSource_SourceId",
                        column: x => x.SourceId,
                        principalTable: "SOUSource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SummaryType (up to 20 characters), TokenCount, GeneratedAt, GeneratedBy and
            // SourceStatusAtGen are required, yet SummaryText may be null, so a row can exist
            // without text. SourceStatusAtGen is a plain int with no foreign key.
            migrationBuilder.CreateTable(
                name: "SOUSourceSummary",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    SummaryType = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    SummaryText = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: false),
                    GeneratedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    GeneratedBy = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    SourceStatusAtGen = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUSourceSummary", x => x.Id);
                    // Summaries are removed with their source.
                    table.ForeignKey(
                        name: "FK_SOUSourceSummary_SOUSource_SourceId",
                        column: x => x.SourceId,
                        principalTable: "SOUSource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A link row ties one source to one Ach id, with a required LinkType of up to 50
            // characters and optional Notes of up to 500. Only SourceId has a foreign key, so
            // AchId is not checked against any table here.
            migrationBuilder.CreateTable(
                name: "SOUSourceToAch",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    LinkType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Notes = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUSourceToAch", x => x.Id);
                    // Cascade removes a source's Ach links with the source, while their history
                    // rows stay.
                    table.ForeignKey(
                        name: "FK_SOUSourceToAch_SOUSource_SourceId",
                        column: x => x.SourceId,
                        principalTable: "SOUSource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Transition rows require SourceId, TransitionType, both status ids, ActorId and
            // TransitionedAt. Reason is capped at 500 characters. ValidationResultJson is
            // nvarchar(max) with no check on its content, so any string fits.
            migrationBuilder.CreateTable(
                name: "SOUStateTransitionLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    TransitionType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    PreviousStatusId = table.Column<int>(type: "int", nullable: false),
                    NewStatusId = table.Column<int>(type: "int", nullable: false),
                    ActorId = table.Column<int>(type: "int", nullable: false),
                    TransitionedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Reason = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    ValidationResultJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUStateTransitionLog", x => x.Id);
                    // A source's transition rows are deleted with the source; only the history
                    // copies remain.
                    table.ForeignKey(
                        name: "FK_SOUStateTransitionLog_SOUSource_SourceId",
                        column: x => x.SourceId,
                        principalTable: "SOUSource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Access log rows need an ArtifactId, an AccessedAt, an Action of up to 100 characters
            // and a Success flag. AccountId may be null, so an access without an account can still
            // be logged. RemoteIp allows 50 characters, enough for the longest textual IPv6
            // address of 45.
            migrationBuilder.CreateTable(
                name: "SOUArtifactAccessLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ArtifactId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    AccessedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Action = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Success = table.Column<bool>(type: "bit", nullable: false),
                    RemoteIp = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    UserAgent = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    Note = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUArtifactAccessLog", x => x.Id);
                    // Access logs are deleted with their artifact, so a source delete removes them
                    // too.
                    table.ForeignKey(
                        name: "FK_SOUArtifactAccessLog_SOUArtifact_ArtifactId",
                        column: x => x.ArtifactId,
                        principalTable: "SOUArtifact",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The unique index below allows one text row per artifact. ExtractedText and
            // FailureReason are nvarchar(max) and may be null, while ExtractionMethod,
            // ExtractedAt, IsComplete and CharacterCount are required. ProcessingDurationMs is a
            // nullable bigint.
            migrationBuilder.CreateTable(
                name: "SOUArtifactText",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ArtifactId = table.Column<int>(type: "int", nullable: false),
                    ExtractedText = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExtractionMethod = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    ExtractedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsComplete = table.Column<bool>(type: "bit", nullable: false),
                    CharacterCount = table.Column<int>(type: "int", nullable: false),
                    ExtractorVersion = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    FailureReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProcessingDurationMs = table.Column<long>(type: "bigint", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUArtifactText", x => x.Id);
                    // Cascade removes the text with its artifact. From here the delete reaches
                    // chunks and, once ArtifactSentenceLinks is applied, sentences.
                    table.ForeignKey(
                        name: "FK_SOUArtifactText_SOUArtifact_ArtifactId",
                        column: x => x.ArtifactId,
                        principalTable: "SOUArtifact",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Chunks store required StartChar, EndChar and ChunkIndex ints and a required Text,
            // with Embedding as raw varbinary(max) bytes and a nullable TokenCount. The schema
            // does not check that the offsets lie inside the parent text or that ChunkIndex values
            // run without gaps.
            migrationBuilder.CreateTable(
                name: "SOUArtifactChunk",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ArtifactTextId = table.Column<int>(type: "int", nullable: false),
                    StartChar = table.Column<int>(type: "int", nullable: false),
                    ChunkIndex = table.Column<int>(type: "int", nullable: false),
                    EndChar = table.Column<int>(type: "int", nullable: false),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Embedding = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SOUArtifactChunk", x => x.Id);
                    // Chunks go with their text; AchToArtifactChunkLinks later adds a cascading
                    // foreign key from its link table to this table's Id.
                    table.ForeignKey(
                        name: "FK_SOUArtifactChunk_SOUArtifactText_ArtifactTextId",
                        column: x => x.ArtifactTextId,
                        principalTable: "SOUArtifactText",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Two authorities cannot share an InternalRef, so a second insert of the same value
            // fails. Whether two values differing only in case count as equal depends on the
            // column collation.
            migrationBuilder.CreateIndex(
                name: "IX_REFSourceAuthority_InternalRef",
                table: "REFSourceAuthority",
                column: "InternalRef",
                unique: true);

            // The index is not unique, so several authorities may share a Rank.
            migrationBuilder.CreateIndex(
                name: "IX_REFSourceAuthority_Rank",
                table: "REFSourceAuthority",
                column: "Rank");

            // With Active first, the rows for active types sit together in the index, already
            // sorted by Order.
            migrationBuilder.CreateIndex(
                name: "IX_REFSourceType_Active_Order",
                table: "REFSourceType",
                columns: new[] { "Active", "Order" });

            // InternalRef is unique among source types too, with case handled by the column
            // collation as for authorities.
            migrationBuilder.CreateIndex(
                name: "IX_REFSourceType_InternalRef",
                table: "REFSourceType",
                column: "InternalRef",
                unique: true);

            // The index is not unique, so the same content hash may appear on several artifacts
            // and a lookup by hash finds them all. 64 characters fit a 32-byte digest written as
            // hex, two characters per byte.
            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifact_ContentHash",
                table: "SOUArtifact",
                column: "ContentHash");

            // Serves both listing a source's artifacts and the cascade from SOUSource, which has
            // to find dependent rows by SourceId.
            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifact_SourceId",
                table: "SOUArtifact",
                column: "SourceId");

            // Access logs get separate indexes on AccessedAt, AccountId and ArtifactId, so each
            // can be filtered on its own.
            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifactAccessLog_AccessedAt",
                table: "SOUArtifactAccessLog",
                column: "AccessedAt");

            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifactAccessLog_AccountId",
                table: "SOUArtifactAccessLog",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifactAccessLog_ArtifactId",
                table: "SOUArtifactAccessLog",
                column: "ArtifactId");

            // Sorting by ArtifactTextId then ChunkIndex returns a text's chunks in ChunkIndex
            // order. The index is not unique, so two chunks with the same ChunkIndex under one
            // text are accepted.
            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifactChunk_ArtifactTextId_ChunkIndex",
                table: "SOUArtifactChunk",
                columns: new[] { "ArtifactTextId", "ChunkIndex" });

            // Unique on ArtifactId, so inserting a second text for an artifact fails; a new text
            // for that artifact has to update or replace the existing row.
            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifactText_ArtifactId",
                table: "SOUArtifactText",
                column: "ArtifactId",
                unique: true);

            // Lets texts be filtered by their IsComplete flag without reading the nvarchar(max)
            // text columns.
            migrationBuilder.CreateIndex(
                name: "IX_SOUArtifactText_IsComplete",
                table: "SOUArtifactText",
                column: "IsComplete");

            // EntityType leads, so all events of one entity kind sit together, and within that
            // kind the rows for one EntityId are adjacent.
            migrationBuilder.CreateIndex(
                name: "IX_SOUChangeEvent_EntityType_EntityId",
                table: "SOUChangeEvent",
                columns: new[] { "EntityType", "EntityId" });

            // Filters events by type on its own, apart from the entity pair above.
            migrationBuilder.CreateIndex(
                name: "IX_SOUChangeEvent_EventType",
                table: "SOUChangeEvent",
                column: "EventType");

            // Lets unprocessed events, those with IsProcessed false, be picked out by index.
            migrationBuilder.CreateIndex(
                name: "IX_SOUChangeEvent_IsProcessed",
                table: "SOUChangeEvent",
                column: "IsProcessed");

            // Orders events by Timestamp, a required column that is separate from CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_SOUChangeEvent_Timestamp",
                table: "SOUChangeEvent",
                column: "Timestamp");

            // AcceptedAt is nullable, so sources that have no acceptance time share the NULL entry
            // in this index.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSource_AcceptedAt",
                table: "SOUSource",
                column: "AcceptedAt");

            // Along with the SourceTypeId index below, this index backs the two restricting
            // foreign keys, so checking whether an authority or type is still in use can read an
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSource_AuthorityLevelId",
                table: "SOUSource",
                column: "AuthorityLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_SOUSource_SourceTypeId",
                table: "SOUSource",
                column: "SourceTypeId");

            // Since StatusId has no foreign key, this index alone serves lookups of sources by
            // status.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSource_StatusId",
                table: "SOUSource",
                column: "StatusId");

            // Title is at most 256 characters, which is 512 bytes as nvarchar, under SQL Server's
            // 900-byte index key limit, so any title fits the key.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSource_Title",
                table: "SOUSource",
                column: "Title");

            // Orders summaries by their required GeneratedAt time.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSourceSummary_GeneratedAt",
                table: "SOUSourceSummary",
                column: "GeneratedAt");

            // The index is not unique, so a source can hold several summaries of the same
            // SummaryType; the pair finds them by source and type.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSourceSummary_SourceId_SummaryType",
                table: "SOUSourceSummary",
                columns: new[] { "SourceId", "SummaryType" });

            // AchId has no foreign key, so this index is what lets a source link be found by its
            // Ach id.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSourceToAch_AchId",
                table: "SOUSourceToAch",
                column: "AchId");

            migrationBuilder.CreateIndex(
                name: "IX_SOUSourceToAch_SourceId",
                table: "SOUSourceToAch",
                column: "SourceId");

            // One link per source and Ach id: SourceId 5 with AchId 9 can be inserted once, and a
            // repeat of that pair fails. The single-column indexes above serve lookups from either
            // side.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSourceToAch_SourceId_AchId",
                table: "SOUSourceToAch",
                columns: new[] { "SourceId", "AchId" },
                unique: true);

            // On the history table, the Id index finds every stored version of one link.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSourceToAchHistory_Id",
                table: "SOUSourceToAch_History",
                column: "Id");

            // The SourceId index finds every history row recorded for one source, including rows
            // of links that no longer exist.
            migrationBuilder.CreateIndex(
                name: "IX_SOUSourceToAchHistory_SourceId",
                table: "SOUSourceToAch_History",
                column: "SourceId");

            // Transition rows can be read per source through this index.
            migrationBuilder.CreateIndex(
                name: "IX_SOUStateTransitionLog_SourceId",
                table: "SOUStateTransitionLog",
                column: "SourceId");

            // This index reads transition rows in time order across all sources.
            migrationBuilder.CreateIndex(
                name: "IX_SOUStateTransitionLog_TransitionedAt",
                table: "SOUStateTransitionLog",
                column: "TransitionedAt");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // History tables, change events and leaf tables go first, then SOUArtifactText,
            // SOUArtifact, SOUSource and the two reference tables, so each table is dropped only
            // after every table whose foreign key points at it. The tables added by
            // ArtifactSentenceLinks and AchToArtifactChunkLinks reference SOUArtifactText and
            // SOUArtifactChunk, so those migrations have to be rolled back before this Down can
            // succeed.
            migrationBuilder.DropTable(
                name: "REFSourceAuthority_History");

            migrationBuilder.DropTable(
                name: "REFSourceType_History");

            migrationBuilder.DropTable(
                name: "SOUArtifactAccessLog");

            // Chunks go here, ahead of SOUArtifactText near the end, because their foreign key
            // points at it.
            migrationBuilder.DropTable(
                name: "SOUArtifactChunk");

            migrationBuilder.DropTable(
                name: "SOUChangeEvent");

            // Index state, summaries, Ach links and transition rows all reference SOUSource, so
            // they are dropped before it.
            migrationBuilder.DropTable(
                name: "SOUIndexState");

            migrationBuilder.DropTable(
                name: "SOUSource_History");

            migrationBuilder.DropTable(
                name: "SOUSourceSummary");

            migrationBuilder.DropTable(
                name: "SOUSourceSummary_History");

            migrationBuilder.DropTable(
                name: "SOUSourceToAch");

            migrationBuilder.DropTable(
                name: "SOUSourceToAch_History");

            migrationBuilder.DropTable(
                name: "SOUStateTransitionLog");

            migrationBuilder.DropTable(
                name: "SOUStateTransitionLog_History");

            // Text, then artifact, then source follows the foreign key chain from the leaves to
            // the root, each dropped once nothing references it.
            migrationBuilder.DropTable(
                name: "SOUArtifactText");

            migrationBuilder.DropTable(
                name: "SOUArtifact");

            migrationBuilder.DropTable(
                name: "SOUSource");

            // The reference tables go last, after SOUSource and its restricting foreign keys are
            // gone.
            migrationBuilder.DropTable(
                name: "REFSourceAuthority");

            migrationBuilder.DropTable(
                name: "REFSourceType");
        }
    }
}

/*
 * Builds the whole storage of the AI module in a single migration. Up creates the chat sessions
 * with the rows that hang off them, the chat, user and deployment settings, the achievement
 * quality rows, and a history table beside ten of them; Down drops all of them again. Up creates
 * each principal before the tables whose foreign keys point at it, and Down drops dependents
 * first. Every table ends in the same audit columns. The history tables have no foreign keys, so
 * their rows outlive the records they copy.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Module.AI.Storage.Migrations
{
    /// <inheritdoc />
    public partial class InitializeAiStorage : Migration
    {
        // Creates the tables that Down drops, as the current mappings shape them.
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AchQuality holds an int Rating per achievement and Factor; the unique index at the
            // end of Up allows one row per pair. Assessment is capped at 4000 characters and is
            // the column DeliverableQualityAdvisorService fills with the serialized analysis.
            // RowVersion is a timestamp column, which SQL Server rewrites on every insert and
            // update.
            migrationBuilder.CreateTable(
                name: "AchQuality",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    Factor = table.Column<int>(type: "int", nullable: false),
                    Rating = table.Column<int>(type: "int", nullable: false),
                    Assessment = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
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
                    // An identity key counting 1, 2, 3. DeliverableQualityAdvisorService finds
                    // rows by AchId and Factor, not by this key.
                    table.PrimaryKey("PK_AchQuality", x => x.Id);
                });

            // Has the same data columns as AchQuality, but all nullable, plus ChangeType and
            // Hidden. With no foreign key and no unique index, one Id may appear in any number of
            // rows.
            migrationBuilder.CreateTable(
                name: "AchQuality_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: true),
                    Factor = table.Column<int>(type: "int", nullable: true),
                    Rating = table.Column<int>(type: "int", nullable: true),
                    Assessment = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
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
                    // Keyed on HistoryId. A record's rows are found through the Id and Version
                    // index created near the end of Up.
                    table.PrimaryKey("PK_AchQuality_History", x => x.HistoryId);
                });

            // History of GAIChatAction. It has the same columns as the live table created further
            // down, but every data column is nullable here, including SessionId, RecordType and
            // ReasonText, which are required there.
            migrationBuilder.CreateTable(
                name: "GAIChatAction_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    SessionId = table.Column<int>(type: "int", nullable: true),
                    WorkspaceId = table.Column<int>(type: "int", nullable: true),
                    RecordId = table.Column<int>(type: "int", nullable: true),
                    RecordType = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    ActionType = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    Status = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    PerformedBy = table.Column<int>(type: "int", nullable: true),
                    ReasonText = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ApprovedBy = table.Column<int>(type: "int", nullable: true),
                    ApprovedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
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
                    // There is no foreign key to GAIChatSession, so these rows stay when a session
                    // delete cascades away the live actions.
                    table.PrimaryKey("PK_GAIChatAction_History", x => x.HistoryId);
                });

            // History of GAIChatAttachment. Data is a varbinary(max) column here too, so a history
            // row can carry the file bytes. Size, ImagesIncludedInContext and the names and types
            // that are required on the live table are all nullable here.
            migrationBuilder.CreateTable(
                name: "GAIChatAttachment_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    MessageId = table.Column<int>(type: "int", nullable: true),
                    FileName = table.Column<string>(type: "nvarchar(2048)", maxLength: 2048, nullable: true),
                    ContentType = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Data = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Size = table.Column<long>(type: "bigint", nullable: true),
                    ParsedContent = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: true),
                    ContentSummary = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ChunksMetadata = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ParsedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExtractedImageCount = table.Column<int>(type: "int", nullable: true),
                    ImagesIncludedInContext = table.Column<bool>(type: "bit", nullable: true),
                    ImageMetadata = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    // Keyed on HistoryId and not linked to GAIChatAttachment, so removing an
                    // attachment leaves its history rows in place.
                    table.PrimaryKey("PK_GAIChatAttachment_History", x => x.HistoryId);
                });

            // History of GAIChatAttachmentImage. PageNumber, ImageIndex, SizeKB and SentToAI, all
            // required on the live table, are nullable here, and ImageData is again
            // varbinary(max).
            migrationBuilder.CreateTable(
                name: "GAIChatAttachmentImage_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: true),
                    PageNumber = table.Column<int>(type: "int", nullable: true),
                    ImageIndex = table.Column<int>(type: "int", nullable: true),
                    ImageData = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    ContentType = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    SizeKB = table.Column<int>(type: "int", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SentToAI = table.Column<bool>(type: "bit", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatAttachmentImage_History", x => x.HistoryId);
                });

            // This is the table DeploymentUtilityService reads and writes. Active is a required
            // bit that GetAllAsync filters on and DeleteAsync clears. Preview is a required bit
            // and Type a required int. Host, Name and APIKey are optional strings of at most 512,
            // 256 and 512 characters.
            migrationBuilder.CreateTable(
                name: "GAIChatDeployment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Host = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: true),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    APIKey = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Preview = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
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
                    // The identity key supplies the value when
                    // DeploymentUtilityService.CreateAsync saves an entity whose Id it has set to
                    // 0.
                    table.PrimaryKey("PK_GAIChatDeployment", x => x.Id);
                });

            // History of GAIChatMessage. SessionId, Role (at most 50 characters), Content and
            // Timestamp are all nullable here, though each is required on the live table.
            migrationBuilder.CreateTable(
                name: "GAIChatMessage_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    SessionId = table.Column<int>(type: "int", nullable: true),
                    Role = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatMessage_History", x => x.HistoryId);
                });

            // History of GAIChatMessageSummary. SessionId, FromMessageId, ToMessageId and
            // TokenCount are nullable ints with no links to other tables.
            migrationBuilder.CreateTable(
                name: "GAIChatMessageSummary_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    SessionId = table.Column<int>(type: "int", nullable: true),
                    FromMessageId = table.Column<int>(type: "int", nullable: true),
                    ToMessageId = table.Column<int>(type: "int", nullable: true),
                    Summary = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatMessageSummary_History", x => x.HistoryId);
                });

            // GAIChatSession is the principal for six tables: GAIChatAction, GAIChatMessage,
            // GAIChatMessageSummary, GAIChatSystemPrompt, GAIChatToInd and GAIChatAccessLog. It is
            // therefore created before all of them. Title (at most 500 characters) and
            // ParticipantId are required, Options is unbounded text, and Hidden is a required bit
            // on the live row.
            migrationBuilder.CreateTable(
                name: "GAIChatSession",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                    ParticipantId = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Options = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    // Every session foreign key below targets this Id through principalColumn.
                    table.PrimaryKey("PK_GAIChatSession", x => x.Id);
                });

            // History of GAIChatSession. Title and ParticipantId become nullable, while Hidden
            // stays a required bit, as it is on the live table.
            migrationBuilder.CreateTable(
                name: "GAIChatSession_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    ParticipantId = table.Column<int>(type: "int", nullable: true),
                    Options = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatSession_History", x => x.HistoryId);
                });

            // GAIChatSetting has one chat configuration per row. Title, Deployment, Model and
            // SystemMessage are required. Temperature, TopP, FrequencyPenalty and PresencePenalty
            // are optional real columns, Seed is an optional bigint, and LogitBiases, Tools and
            // Converters are unbounded text. Deployment is a 256-character string with no foreign
            // key to GAIChatDeployment, so deactivating a deployment row changes nothing here.
            migrationBuilder.CreateTable(
                name: "GAIChatSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                    Deployment = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Model = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    SystemMessage = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Temperature = table.Column<float>(type: "real", nullable: true),
                    TopP = table.Column<float>(type: "real", nullable: true),
                    FrequencyPenalty = table.Column<float>(type: "real", nullable: true),
                    PresencePenalty = table.Column<float>(type: "real", nullable: true),
                    LogitBiases = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IncludeLogProbabilities = table.Column<bool>(type: "bit", nullable: true),
                    TopLogProbabilityCount = table.Column<int>(type: "int", nullable: true),
                    MaxOutputTokenCount = table.Column<int>(type: "int", nullable: true),
                    Seed = table.Column<long>(type: "bigint", nullable: true),
                    Tools = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Converters = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    // An identity key; no other table in this migration references it.
                    table.PrimaryKey("PK_GAIChatSetting", x => x.Id);
                });

            // History of GAIChatSetting. Every configuration column is nullable, including the
            // four that are required on the live table.
            migrationBuilder.CreateTable(
                name: "GAIChatSetting_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    Deployment = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Model = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    SystemMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Temperature = table.Column<float>(type: "real", nullable: true),
                    TopP = table.Column<float>(type: "real", nullable: true),
                    FrequencyPenalty = table.Column<float>(type: "real", nullable: true),
                    PresencePenalty = table.Column<float>(type: "real", nullable: true),
                    LogitBiases = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IncludeLogProbabilities = table.Column<bool>(type: "bit", nullable: true),
                    TopLogProbabilityCount = table.Column<int>(type: "int", nullable: true),
                    MaxOutputTokenCount = table.Column<int>(type: "int", nullable: true),
                    Seed = table.Column<long>(type: "bigint", nullable: true),
                    Tools = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Converters = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatSetting_History", x => x.HistoryId);
                });

            // History of GAIChatToInd. ChatId, IndId and RoleId are nullable, and unlike on the
            // live table they have no unique pair index, so the same chat and individual can
            // appear in many rows.
            migrationBuilder.CreateTable(
                name: "GAIChatToInd_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    ChatId = table.Column<int>(type: "int", nullable: true),
                    IndId = table.Column<int>(type: "int", nullable: true),
                    RoleId = table.Column<int>(type: "int", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatToInd_History", x => x.HistoryId);
                });

            // GAIChatUserSetting keeps an unbounded Memory text per row against an AccountId. In
            // this migration, AccountId is nullable, has no index and has no foreign key.
            migrationBuilder.CreateTable(
                name: "GAIChatUserSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    Memory = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatUserSetting", x => x.Id);
                });

            // History of GAIChatUserSetting, with the same two data columns, both nullable.
            migrationBuilder.CreateTable(
                name: "GAIChatUserSetting_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Memory = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccountId = table.Column<int>(type: "int", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatUserSetting_History", x => x.HistoryId);
                });

            // Created after GAIChatSession, because SessionId must name an existing session.
            // SessionId, WorkspaceId, RecordId, RecordType, ActionType, Status, PerformedBy and
            // ReasonText are all required. ApprovedBy and ApprovedOn stay null until they are set.
            // The three strings are capped at 64 characters.
            migrationBuilder.CreateTable(
                name: "GAIChatAction",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SessionId = table.Column<int>(type: "int", nullable: false),
                    WorkspaceId = table.Column<int>(type: "int", nullable: false),
                    RecordId = table.Column<int>(type: "int", nullable: false),
                    RecordType = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    ActionType = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    Status = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    PerformedBy = table.Column<int>(type: "int", nullable: false),
                    ReasonText = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ApprovedBy = table.Column<int>(type: "int", nullable: true),
                    ApprovedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatAction", x => x.Id);
                    // Cascades, so deleting a session deletes its action rows in the same
                    // statement, while the matching history rows remain.
                    table.ForeignKey(
                        name: "FK_GAIChatAction_GAIChatSession_SessionId",
                        column: x => x.SessionId,
                        principalTable: "GAIChatSession",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GAIChatMessage is the principal for attachments, tool calls and access logs, so it
            // is created before them. SessionId, Role (at most 50 characters), Content and
            // Timestamp are all required.
            migrationBuilder.CreateTable(
                name: "GAIChatMessage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SessionId = table.Column<int>(type: "int", nullable: false),
                    Role = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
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
                    // Attachments, tool calls and access logs all point at this Id.
                    table.PrimaryKey("PK_GAIChatMessage", x => x.Id);
                    // Cascades from session to message. A session delete also removes its messages
                    // and, through the attachment and image cascades, their attachments and
                    // images, provided no restricting or NoAction reference still points at any of
                    // them.
                    table.ForeignKey(
                        name: "FK_GAIChatMessage_GAIChatSession_SessionId",
                        column: x => x.SessionId,
                        principalTable: "GAIChatSession",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GAIChatMessageSummary holds a Summary text and a required TokenCount per session
            // row. FromMessageId and ToMessageId are required ints without foreign keys, so they
            // are not checked against GAIChatMessage.
            migrationBuilder.CreateTable(
                name: "GAIChatMessageSummary",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SessionId = table.Column<int>(type: "int", nullable: false),
                    FromMessageId = table.Column<int>(type: "int", nullable: false),
                    ToMessageId = table.Column<int>(type: "int", nullable: false),
                    Summary = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: false),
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
                    table.PrimaryKey("PK_GAIChatMessageSummary", x => x.Id);
                    // Cascades from GAIChatSession, as actions and messages do.
                    table.ForeignKey(
                        name: "FK_GAIChatMessageSummary_GAIChatSession_SessionId",
                        column: x => x.SessionId,
                        principalTable: "GAIChatSession",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GAIChatSystemPrompt holds a required Prompt text for a session. It has to exist
            // before GAIChatAccessLog, which references it.
            migrationBuilder.CreateTable(
                name: "GAIChatSystemPrompt",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SessionId = table.Column<int>(type: "int", nullable: false),
                    Prompt = table.Column<string>(type: "nvarchar(max)", nullable: false),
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
                    table.PrimaryKey("PK_GAIChatSystemPrompt", x => x.Id);
                    // Restrict, unlike the cascades around it. Deleting a session fails while any
                    // system prompt row still points at it, so those prompt rows have to be
                    // removed first.
                    table.ForeignKey(
                        name: "FK_GAIChatSystemPrompt_GAIChatSession_SessionId",
                        column: x => x.SessionId,
                        principalTable: "GAIChatSession",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // GAIChatToInd links a session to an individual with a RoleId; ChatId, IndId and
            // RoleId are all required.
            migrationBuilder.CreateTable(
                name: "GAIChatToInd",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ChatId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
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
                    table.PrimaryKey("PK_GAIChatToInd", x => x.Id);
                    // The key column is ChatId, not SessionId, and it cascades, so a session
                    // delete removes its individual links.
                    table.ForeignKey(
                        name: "FK_GAIChatToInd_GAIChatSession_ChatId",
                        column: x => x.ChatId,
                        principalTable: "GAIChatSession",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per file on a message. FileName (at most 2048 characters), ContentType (at
            // most 256), Size (bigint) and ImagesIncludedInContext are required. Data is an
            // optional varbinary(max). ParsedContent, TokenCount, ContentSummary, ChunksMetadata,
            // ParsedAt, ExtractedImageCount and ImageMetadata are optional.
            migrationBuilder.CreateTable(
                name: "GAIChatAttachment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MessageId = table.Column<int>(type: "int", nullable: false),
                    FileName = table.Column<string>(type: "nvarchar(2048)", maxLength: 2048, nullable: false),
                    ContentType = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Data = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Size = table.Column<long>(type: "bigint", nullable: false),
                    ParsedContent = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TokenCount = table.Column<int>(type: "int", nullable: true),
                    ContentSummary = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ChunksMetadata = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ParsedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExtractedImageCount = table.Column<int>(type: "int", nullable: true),
                    ImagesIncludedInContext = table.Column<bool>(type: "bit", nullable: false),
                    ImageMetadata = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    // The principal for GAIChatAttachmentImage, created last in this group.
                    table.PrimaryKey("PK_GAIChatAttachment", x => x.Id);
                    // Cascades from GAIChatMessage, so deleting a message removes its attachments,
                    // and those in turn remove their images through the image cascade.
                    table.ForeignKey(
                        name: "FK_GAIChatAttachment_GAIChatMessage_MessageId",
                        column: x => x.MessageId,
                        principalTable: "GAIChatMessage",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per tool call on a message. FunctionName (at most 100 characters) is
            // required. CallId (at most 100) and Type (at most 50) are optional, Arguments and
            // Result are unbounded text, and Duration is an optional time value.
            migrationBuilder.CreateTable(
                name: "GAIChatToolCall",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MessageId = table.Column<int>(type: "int", nullable: false),
                    FunctionName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    CallId = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    Type = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Arguments = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Result = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Duration = table.Column<TimeSpan>(type: "time", nullable: true),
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
                    table.PrimaryKey("PK_GAIChatToolCall", x => x.Id);
                    // No onDelete is given, so the key takes the migration builder's default of
                    // NoAction. A message that still has tool call rows cannot be deleted,
                    // directly or through a session cascade, until those rows are gone.
                    table.ForeignKey(
                        name: "FK_GAIChatToolCall_GAIChatMessage_MessageId",
                        column: x => x.MessageId,
                        principalTable: "GAIChatMessage",
                        principalColumn: "Id");
                });

            // Each row needs a SessionId, a MessageId, a SystemPromptId, an AccessedAt time and a
            // DeploymentName of at most 256 characters. It is created only after all three of its
            // principals exist.
            migrationBuilder.CreateTable(
                name: "GAIChatAccessLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SessionId = table.Column<int>(type: "int", nullable: false),
                    MessageId = table.Column<int>(type: "int", nullable: false),
                    SystemPromptId = table.Column<int>(type: "int", nullable: false),
                    AccessedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeploymentName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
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
                    table.PrimaryKey("PK_GAIChatAccessLog", x => x.Id);
                    // Restrict on the message key: a message with any access log row pointing at
                    // it cannot be deleted, so the log rows have to go first.
                    table.ForeignKey(
                        name: "FK_GAIChatAccessLog_GAIChatMessage_MessageId",
                        column: x => x.MessageId,
                        principalTable: "GAIChatMessage",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The session key restricts too. While a log row points at a session, the
                    // whole session delete fails, its cascades included.
                    table.ForeignKey(
                        name: "FK_GAIChatAccessLog_GAIChatSession_SessionId",
                        column: x => x.SessionId,
                        principalTable: "GAIChatSession",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The system prompt key restricts as well, as the prompt's own key toward
                    // GAIChatSession does.
                    table.ForeignKey(
                        name: "FK_GAIChatAccessLog_GAIChatSystemPrompt_SystemPromptId",
                        column: x => x.SystemPromptId,
                        principalTable: "GAIChatSystemPrompt",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One image per row for an attachment. PageNumber, ImageIndex, SizeKB and SentToAI are
            // required, ImageData is an optional varbinary(max), ContentType is at most 256
            // characters and Description is unbounded. It comes last because it points at
            // GAIChatAttachment.
            migrationBuilder.CreateTable(
                name: "GAIChatAttachmentImage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    PageNumber = table.Column<int>(type: "int", nullable: false),
                    ImageIndex = table.Column<int>(type: "int", nullable: false),
                    ImageData = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    ContentType = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    SizeKB = table.Column<int>(type: "int", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SentToAI = table.Column<bool>(type: "bit", nullable: false),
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
                    table.PrimaryKey("PK_GAIChatAttachmentImage", x => x.Id);
                    // Cascades, which completes the chain from session to message to attachment to
                    // image. A delete at any level removes the rows below it whenever nothing
                    // restricting stands in the way.
                    table.ForeignKey(
                        name: "FK_GAIChatAttachmentImage_GAIChatAttachment_AttachmentId",
                        column: x => x.AttachmentId,
                        principalTable: "GAIChatAttachment",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique on AchId and Factor, so inserting a second row for a pair that already has
            // one fails. This matches DeliverableQualityAdvisorService, which updates the row it
            // finds and adds one only when none exists.
            migrationBuilder.CreateIndex(
                name: "IX_AchievementQualityFactor",
                table: "AchQuality",
                columns: new[] { "AchId", "Factor" },
                unique: true);

            // A non-unique index, so the history rows of one record can be read in Version order.
            migrationBuilder.CreateIndex(
                name: "IX_AchQualityHistory_Id_Version",
                table: "AchQuality_History",
                columns: new[] { "Id", "Version" });

            // Lets queries that filter or sort the access log by AccessedAt seek instead of
            // scanning.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAccessLog_AccessedAt",
                table: "GAIChatAccessLog",
                column: "AccessedAt");

            // Indexes each of the three restricting keys, so the check made when a message,
            // session or system prompt is deleted can find referencing log rows without a scan.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAccessLog_MessageId",
                table: "GAIChatAccessLog",
                column: "MessageId");

            // The session key, which is checked on every session delete.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAccessLog_SessionId",
                table: "GAIChatAccessLog",
                column: "SessionId");

            // The system prompt key, which is checked on every prompt delete.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAccessLog_SystemPromptId",
                table: "GAIChatAccessLog",
                column: "SystemPromptId");

            // Indexes GAIChatAction.SessionId, the column that lookups by session and the cascade
            // from GAIChatSession follow.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAction_ChatSessionId",
                table: "GAIChatAction",
                column: "SessionId");

            // RecordId has no foreign key; this index serves lookups of actions by it.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAction_RecordId",
                table: "GAIChatAction",
                column: "RecordId");

            // Status is a string of at most 64 characters; the index serves lookups of actions by
            // that value.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAction_Status",
                table: "GAIChatAction",
                column: "Status");

            // WorkspaceId, like RecordId, has no foreign key in this migration; the index serves
            // lookups by it.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAction_WorkspaceId",
                table: "GAIChatAction",
                column: "WorkspaceId");

            // Covers the foreign key MessageId for a message's attachments and for the cascade
            // from GAIChatMessage.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAttachment_MessageId",
                table: "GAIChatAttachment",
                column: "MessageId");

            // Covers AttachmentId for an attachment's images and for the cascade from
            // GAIChatAttachment.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatAttachmentImage_AttachmentId",
                table: "GAIChatAttachmentImage",
                column: "AttachmentId");

            // Covers SessionId for a session's messages and for the cascade from GAIChatSession.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatMessage_SessionId",
                table: "GAIChatMessage",
                column: "SessionId");

            // Covers SessionId for a session's summaries and for the cascade from GAIChatSession.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatMessageSummary_SessionId",
                table: "GAIChatMessageSummary",
                column: "SessionId");

            // Covers SessionId for a session's prompts and for the restrict check on session
            // deletes.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatSystemPrompt_SessionId",
                table: "GAIChatSystemPrompt",
                column: "SessionId");

            // Unique on ChatId and IndId, so an individual is linked at most once per chat.
            // Linking the same individual again with another RoleId fails instead of adding a
            // second row, so a role change has to update the existing row.
            migrationBuilder.CreateIndex(
                name: "IX_ChatToIndLink",
                table: "GAIChatToInd",
                columns: new[] { "ChatId", "IndId" },
                unique: true);

            // Covers MessageId for a message's tool calls and for the NoAction check on message
            // deletes.
            migrationBuilder.CreateIndex(
                name: "IX_GAIChatToolCall_MessageId",
                table: "GAIChatToolCall",
                column: "MessageId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables without foreign keys, namely AchQuality, the history tables,
            // GAIChatDeployment, GAIChatSetting and GAIChatUserSetting, can go in any order. Every
            // table with a foreign key is dropped before the table it points at.
            migrationBuilder.DropTable(
                name: "AchQuality");

            migrationBuilder.DropTable(
                name: "AchQuality_History");

            // Dropped before GAIChatSystemPrompt, GAIChatMessage and GAIChatSession, the three
            // tables its keys reference.
            migrationBuilder.DropTable(
                name: "GAIChatAccessLog");

            // Dropped before GAIChatSession, its principal.
            migrationBuilder.DropTable(
                name: "GAIChatAction");

            migrationBuilder.DropTable(
                name: "GAIChatAction_History");

            migrationBuilder.DropTable(
                name: "GAIChatAttachment_History");

            // Goes before GAIChatAttachment, which its cascade key points at.
            migrationBuilder.DropTable(
                name: "GAIChatAttachmentImage");

            migrationBuilder.DropTable(
                name: "GAIChatAttachmentImage_History");

            // Removes the deployment rows DeploymentUtilityService works on, inactive ones
            // included.
            migrationBuilder.DropTable(
                name: "GAIChatDeployment");

            migrationBuilder.DropTable(
                name: "GAIChatMessage_History");

            // Goes before GAIChatSession, which its key references.
            migrationBuilder.DropTable(
                name: "GAIChatMessageSummary");

            migrationBuilder.DropTable(
                name: "GAIChatMessageSummary_History");

            migrationBuilder.DropTable(
                name: "GAIChatSession_History");

            migrationBuilder.DropTable(
                name: "GAIChatSetting");

            migrationBuilder.DropTable(
                name: "GAIChatSetting_History");

            // Goes before GAIChatSession; its unique ChatId and IndId index goes with it.
            migrationBuilder.DropTable(
                name: "GAIChatToInd");

            migrationBuilder.DropTable(
                name: "GAIChatToInd_History");

            // Goes before GAIChatMessage, the principal of its NoAction key.
            migrationBuilder.DropTable(
                name: "GAIChatToolCall");

            migrationBuilder.DropTable(
                name: "GAIChatUserSetting");

            migrationBuilder.DropTable(
                name: "GAIChatUserSetting_History");

            // Dropped only after GAIChatAccessLog, which references it, and before GAIChatSession,
            // which it references.
            migrationBuilder.DropTable(
                name: "GAIChatSystemPrompt");

            // Dropped after GAIChatAttachmentImage and before GAIChatMessage.
            migrationBuilder.DropTable(
                name: "GAIChatAttachment");

            // Dropped after every table that points at messages: access logs, attachments and tool
            // calls.
            migrationBuilder.DropTable(
                name: "GAIChatMessage");

            // Dropped last, once all six tables with keys to it are gone.
            migrationBuilder.DropTable(
                name: "GAIChatSession");
        }
    }
}

using System;
using Attain.Storage;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    public partial class InitializeStorage : Migration
    {
        /// <inheritdoc />
        // Creates the tables that Down drops, as the current mappings shape them (the Ach network
        // tables and the REFFavorite network columns come with AddAchNetworkLayout).
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "AccountAuthenticator",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Authentication = table.Column<int>(type: "int", nullable: false),
                    SingleSignOn = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountAuthenticator", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AccountAuthenticator_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Authentication = table.Column<int>(type: "int", nullable: false),
                    SingleSignOn = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountAuthenticator_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AccountDefaultSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DataType = table.Column<int>(type: "int", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountDefaultSetting", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AccountDefaultSetting_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DataType = table.Column<int>(type: "int", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountDefaultSetting_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AccountIdentity_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Identity = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Exclusive = table.Column<bool>(type: "bit", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    AuthenticatorId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountIdentity_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AccountSetting_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DefaultId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountSetting_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AchApprove_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    AchHistoryId = table.Column<int>(type: "int", nullable: false),
                    FieldName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FieldValue = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ApproveStatus = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchApprove_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AchDeliverable",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Conjunction = table.Column<int>(type: "int", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchDeliverable", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AchDeliverable_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Conjunction = table.Column<int>(type: "int", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchDeliverable_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AchDeliverableToAchTarget_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeliverableId = table.Column<int>(type: "int", nullable: false),
                    TargetId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchDeliverableToAchTarget_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AchImage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Image = table.Column<byte[]>(type: "image", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Size = table.Column<int>(type: "int", nullable: false),
                    Filename = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchImage", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AchImage_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Image = table.Column<byte[]>(type: "image", nullable: true),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Size = table.Column<int>(type: "int", nullable: false),
                    Filename = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchImage_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AchIndicator_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DueDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchIndicator_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AchIndicatorToNote_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndicatorId = table.Column<int>(type: "int", nullable: false),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchIndicatorToNote_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "AchTarget_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Value = table.Column<decimal>(type: "decimal(19,4)", precision: 19, scale: 4, nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    ConditionRef = table.Column<int>(type: "int", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchTarget_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAccount_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Login = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PasswordTemporary = table.Column<bool>(type: "bit", nullable: true),
                    PasswordExpire = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: true),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    IgnoreEtl = table.Column<bool>(type: "bit", nullable: true),
                    EtlIssue = table.Column<bool>(type: "bit", nullable: true),
                    Highlights = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RemindLater = table.Column<DateTime>(type: "datetime2", nullable: true),
                    FailedSignInAttemptTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    FailedSignInAttempts = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    LockoutStartTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PermanentLockout = table.Column<bool>(type: "bit", nullable: false, defaultValue: false),
                    MfaSecret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MfaAttemptTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    MfaConfigured = table.Column<bool>(type: "bit", nullable: true),
                    ManualLockTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RaldedexStatus = table.Column<int>(type: "int", nullable: false),
                    LiveDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LiveDateRequiresApproval = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccount_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToDevice_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeviceId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToDevice_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToLicense_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LicenseId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToLicense_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToLicenseToFeature_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LicenseId = table.Column<int>(type: "int", nullable: false),
                    FeatureId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToLicenseToFeature_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToNotification_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NotificationId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Read = table.Column<bool>(type: "bit", nullable: false),
                    Dismissed = table.Column<bool>(type: "bit", nullable: false),
                    Flagged = table.Column<bool>(type: "bit", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToNotification_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAch_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NextDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    Agree = table.Column<bool>(type: "bit", nullable: false),
                    AgreeCount = table.Column<int>(type: "int", nullable: true),
                    PendingAgreeCount = table.Column<int>(type: "int", nullable: false),
                    Approve = table.Column<int>(type: "int", nullable: false),
                    Complete = table.Column<int>(type: "int", nullable: false),
                    Priority = table.Column<int>(type: "int", nullable: true),
                    Level = table.Column<int>(type: "int", nullable: false),
                    Confirm = table.Column<bool>(type: "bit", nullable: true),
                    WorkspaceId = table.Column<int>(type: "int", nullable: true),
                    OriginId = table.Column<int>(type: "int", nullable: true),
                    ImageId = table.Column<int>(type: "int", nullable: true),
                    ReviewStatusId = table.Column<int>(type: "int", nullable: true),
                    InReview = table.Column<bool>(type: "bit", nullable: true),
                    Review = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SuggestionCount = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAch_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAch_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ChildId = table.Column<int>(type: "int", nullable: false),
                    ParentId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAch_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAchDeliverable_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    DeliverableId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAchDeliverable_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAchIndicator_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    IndicatorId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAchIndicator_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAttachment_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAttachment_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToInd_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    PermissionLevelId = table.Column<int>(type: "int", nullable: false),
                    PermissionLevelMask = table.Column<int>(type: "int", nullable: false),
                    PermissionMask = table.Column<int>(type: "int", nullable: false),
                    MinEffort = table.Column<int>(type: "int", nullable: true),
                    MaxEffort = table.Column<int>(type: "int", nullable: true),
                    Incentive = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToInd_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToNote_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToNote_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToObject_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    ObjectId = table.Column<int>(type: "int", nullable: false),
                    Guid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToObject_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToSignal_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SignalId = table.Column<int>(type: "int", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToSignal_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAchToSuggestion_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    SuggestionId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToSuggestion_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORAttachment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Link = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Size = table.Column<long>(type: "bigint", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DataRef = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TypeRef = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAttachment", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CORAttachment_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Link = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Size = table.Column<long>(type: "bigint", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DataRef = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TypeRef = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAttachment_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORDepartment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORDepartment", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CORDepartment_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORDepartment_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORInd_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    FirstName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MiddleName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PreferredName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Prefix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Suffix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORInd_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORIndToAttachment_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToAttachment_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORIndToDepartment_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DepartmentId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToDepartment_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORIndToInd_AccessHistory",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Ind1Id = table.Column<int>(type: "int", nullable: false),
                    Ind2Id = table.Column<int>(type: "int", nullable: false),
                    Degree = table.Column<int>(type: "int", nullable: false),
                    ManagerId = table.Column<int>(type: "int", nullable: true),
                    CorrelationName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Reason = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToInd_AccessHistory", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORIndToInd_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ChildId = table.Column<int>(type: "int", nullable: false),
                    ParentId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToInd_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORIndToInd_SecurityHistory_Old",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Ind1Id = table.Column<int>(type: "int", nullable: false),
                    Ind2Id = table.Column<int>(type: "int", nullable: false),
                    Role1Id = table.Column<int>(type: "int", nullable: false),
                    Role2Id = table.Column<int>(type: "int", nullable: false),
                    EffectivePermission1 = table.Column<int>(type: "int", nullable: false),
                    EffectivePermission2 = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: true),
                    LinkSource = table.Column<int>(type: "int", nullable: false),
                    Multilink = table.Column<int>(type: "int", nullable: false),
                    LinkCount = table.Column<int>(type: "int", nullable: false),
                    Level = table.Column<int>(type: "int", nullable: false),
                    Degree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToInd_SecurityHistory_Old", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORIndToOrg_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    OrgId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToOrg_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORNote_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Meta = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TypeId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORNote_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORNoteToAttachment_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORNoteToAttachment_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORObject",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Guid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORObject", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CORObject_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Guid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORObject_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "COROrg_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_COROrg_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORSignal_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: true),
                    DetectedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ResolvedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Confidence = table.Column<decimal>(type: "decimal(5,2)", precision: 5, scale: 2, nullable: true),
                    Explanation = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SmartExplanation = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SmartContext = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORSignal_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORSignalToSource_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SignalId = table.Column<int>(type: "int", nullable: false),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORSignalToSource_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORSupport_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Platform = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CategoryId = table.Column<int>(type: "int", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: true),
                    AppLog = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORSupport_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "CORWorkspace",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Production = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORWorkspace", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CORWorkspace_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Production = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORWorkspace_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "EXTExtract",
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
                    table.PrimaryKey("PK_EXTExtract", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EXTFieldName",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: false),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EXTFieldName", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EXTUserToAccount_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EXTUserToAccount_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "IndProxy_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    ProxyIndId = table.Column<int>(type: "int", nullable: false),
                    Reports = table.Column<int>(type: "int", nullable: false),
                    InheritIndId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IndProxy_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "ITGAction",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Field = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Action = table.Column<int>(type: "int", nullable: false),
                    System = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Type = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Target = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TargetValue = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TargetParent = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ITGAction", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ITGAction_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Field = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Action = table.Column<int>(type: "int", nullable: false),
                    System = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Target = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TargetValue = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TargetParent = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ITGAction_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFAction",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Category = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFAction", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFAction_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Category = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFAction_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFEventType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFEventType", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFEventType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFEventType_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFEvidenceType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFEvidenceType", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFEvidenceType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Title = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFEvidenceType_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFFavorite",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    LinkActive = table.Column<bool>(type: "bit", nullable: false),
                    LinkDefault = table.Column<bool>(type: "bit", nullable: false),
                    PreviewActive = table.Column<bool>(type: "bit", nullable: false),
                    PreviewDefault = table.Column<bool>(type: "bit", nullable: false),
                    NestedActive = table.Column<bool>(type: "bit", nullable: false),
                    NestedDefault = table.Column<bool>(type: "bit", nullable: false),
                    RgraphActive = table.Column<bool>(type: "bit", nullable: false),
                    RgraphDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXDefault = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFFavorite", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFFavorite_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Order = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    LinkActive = table.Column<bool>(type: "bit", nullable: false),
                    LinkDefault = table.Column<bool>(type: "bit", nullable: false),
                    PreviewActive = table.Column<bool>(type: "bit", nullable: false),
                    PreviewDefault = table.Column<bool>(type: "bit", nullable: false),
                    NestedActive = table.Column<bool>(type: "bit", nullable: false),
                    NestedDefault = table.Column<bool>(type: "bit", nullable: false),
                    RgraphActive = table.Column<bool>(type: "bit", nullable: false),
                    RgraphDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXDefault = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFFavorite_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFFavorite_History_Old",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Section = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Order = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    LinkActive = table.Column<bool>(type: "bit", nullable: false),
                    LinkDefault = table.Column<bool>(type: "bit", nullable: false),
                    PreviewActive = table.Column<bool>(type: "bit", nullable: false),
                    PreviewDefault = table.Column<bool>(type: "bit", nullable: false),
                    NestedActive = table.Column<bool>(type: "bit", nullable: false),
                    NestedDefault = table.Column<bool>(type: "bit", nullable: false),
                    RgraphActive = table.Column<bool>(type: "bit", nullable: false),
                    RgraphDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXDefault = table.Column<bool>(type: "bit", nullable: false),
                    BuiltIn = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFFavorite_History_Old", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFFavorite_Old",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InternalRef = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Section = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    LinkActive = table.Column<bool>(type: "bit", nullable: false),
                    LinkDefault = table.Column<bool>(type: "bit", nullable: false),
                    PreviewActive = table.Column<bool>(type: "bit", nullable: false),
                    PreviewDefault = table.Column<bool>(type: "bit", nullable: false),
                    NestedActive = table.Column<bool>(type: "bit", nullable: false),
                    NestedDefault = table.Column<bool>(type: "bit", nullable: false),
                    RgraphActive = table.Column<bool>(type: "bit", nullable: false),
                    RgraphDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixDefault = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL1Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL2Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Active = table.Column<bool>(type: "bit", nullable: false),
                    MatrixL3Default = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXActive = table.Column<bool>(type: "bit", nullable: false),
                    MatrixLXDefault = table.Column<bool>(type: "bit", nullable: false),
                    BuiltIn = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFFavorite_Old", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFFeature",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InternalRef = table.Column<int>(type: "int", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFFeature", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFFeature_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InternalRef = table.Column<int>(type: "int", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFFeature_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFLicense",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    EffectiveDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFLicense", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFLicense_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    EffectiveDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFLicense_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFLicenseToFeature_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LicenseId = table.Column<int>(type: "int", nullable: false),
                    FeatureId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFLicenseToFeature_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFLinkType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title1 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LinkedTitle1 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LinkedTitle2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InternalRef = table.Column<int>(type: "int", nullable: false),
                    Direction = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Subject1Id = table.Column<int>(type: "int", nullable: false),
                    Subject2Id = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFLinkType_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DataType = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSetting", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFSetting_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DataType = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSetting_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFSignalType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSignalType", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFSignalType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Title = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSignalType_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFSort_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    SubjectId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSort_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFStatus_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Color = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Open = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    Achieved = table.Column<bool>(type: "bit", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: true),
                    SubjectId = table.Column<int>(type: "int", nullable: false),
                    ReqAgreeNote = table.Column<bool>(type: "bit", nullable: false),
                    Requires = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFStatus_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFSuggestion",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSuggestion", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFSuggestion_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSuggestion_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFSupportCategory",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSupportCategory", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFSupportCategory_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSupportCategory_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFTemplate",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Header = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTemplate", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFTemplate_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Header = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTemplate_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFTheme",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Link = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Resource = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTheme", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFTheme_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Link = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Resource = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTheme_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFThemeImage_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Image = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Dimension = table.Column<int>(type: "int", nullable: false),
                    FixedValue = table.Column<int>(type: "int", nullable: false),
                    Margin = table.Column<int>(type: "int", nullable: false),
                    ThemeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFThemeImage_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SubjectId = table.Column<int>(type: "int", nullable: false),
                    BuiltIn = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    ReqAgreeNote = table.Column<bool>(type: "bit", nullable: false),
                    DeliverableOption = table.Column<int>(type: "int", nullable: false),
                    TargetOption = table.Column<int>(type: "int", nullable: false),
                    IndicatorOption = table.Column<int>(type: "int", nullable: false),
                    ClearDates = table.Column<bool>(type: "bit", nullable: false),
                    AutoClearDates = table.Column<bool>(type: "bit", nullable: false),
                    AutoLinkTypeId = table.Column<int>(type: "int", nullable: false),
                    IndLinkRequired = table.Column<bool>(type: "bit", nullable: false),
                    ManagersHidden = table.Column<bool>(type: "bit", nullable: false),
                    PeersHidden = table.Column<bool>(type: "bit", nullable: false),
                    Mask = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFType_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFTypeToLinkType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTypeToLinkType_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFTypeToStatus_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTypeToStatus_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "REFWho",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFWho", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "REFWho_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFWho_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "RULActToAcc_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    AccId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToAcc_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "RULActToExtHistory_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    ExternalAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToExtHistory_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "RULActToInd_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToInd_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "RULActToWho_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    WhoId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToWho_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "RULEvtToInd_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULEvtToInd_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "RULEvtToWho_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    WhoId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULEvtToWho_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SECAchByAchHierarchy",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndDirection = table.Column<int>(type: "int", nullable: false),
                    AchDirection = table.Column<int>(type: "int", nullable: false),
                    AchDegree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECAchByAchHierarchy", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SECAchByAchHierarchy_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    IndDirection = table.Column<int>(type: "int", nullable: false),
                    AchDirection = table.Column<int>(type: "int", nullable: false),
                    AchDegree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECAchByAchHierarchy_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SECAchByIndHierarchy",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndDirection = table.Column<int>(type: "int", nullable: false),
                    IndDegree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECAchByIndHierarchy", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SECAchByIndHierarchy_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    IndDirection = table.Column<int>(type: "int", nullable: false),
                    IndDegree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECAchByIndHierarchy_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SECAchByType_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    IndDirection = table.Column<int>(type: "int", nullable: false),
                    IndDegree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECAchByType_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SECPermission",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Mask = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECPermission", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SECPermissionLevel",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Mask = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECPermissionLevel", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SECRole",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Mask = table.Column<int>(type: "int", nullable: false),
                    Primary = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECRole", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SECRole_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Mask = table.Column<int>(type: "int", nullable: false),
                    Primary = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECRole_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SECSubject",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECSubject", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SignalEvidence_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    SignalId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    RefTable = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    RefId = table.Column<int>(type: "int", nullable: false),
                    Reason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignalEvidence_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSAlert_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    DeviceId = table.Column<int>(type: "int", nullable: false),
                    Count = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSAlert_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSDevice",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    SynchronizedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSDevice", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SYSDevice_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    SynchronizedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSDevice_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSEventOld_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    CorrelId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    TypeRef = table.Column<int>(type: "int", nullable: false),
                    StatusRef = table.Column<int>(type: "int", nullable: false),
                    ErrorCode = table.Column<int>(type: "int", nullable: false),
                    Sender = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Receipient = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TemplateId = table.Column<int>(type: "int", nullable: true),
                    SentMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSEventOld_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSEventToRule_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    EventId = table.Column<int>(type: "int", nullable: false),
                    Handled = table.Column<bool>(type: "bit", nullable: false),
                    HandledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSEventToRule_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSHelp",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Format = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSHelp", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SYSHelp_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Format = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSHelp_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSHelpResource",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Data = table.Column<byte[]>(type: "image", nullable: false),
                    Size = table.Column<long>(type: "bigint", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSHelpResource", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SYSHelpResource_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Data = table.Column<byte[]>(type: "image", nullable: true),
                    Size = table.Column<long>(type: "bigint", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSHelpResource_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSHighlight",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ProductVersion = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Highlight = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSHighlight", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SYSHighlight_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    ProductVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    MimeType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Highlight = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSHighlight_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSJob",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Schedule = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Timezone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSJob", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SYSJob_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Schedule = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timezone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSJob_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSNew_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Receipt = table.Column<bool>(type: "bit", nullable: false),
                    ReceiptDevice = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSNew_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSNotification_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Count = table.Column<int>(type: "int", nullable: false),
                    Date = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSNotification_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSPasswordReset_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Guid = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Expires = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSPasswordReset_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSReviewField",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false, defaultValue: true),
                    Target = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Reusable = table.Column<bool>(type: "bit", nullable: false, defaultValue: true),
                    Order = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSReviewField", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SYSReviewField_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Target = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Reusable = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSReviewField_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSReviewValue_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FieldId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSReviewValue_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "SYSRulToAct_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSRulToAct_History", x => x.HistoryId);
                });

            migrationBuilder.CreateTable(
                name: "EXTLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ExtractId = table.Column<int>(type: "int", nullable: false),
                    RowNumber = table.Column<int>(type: "int", nullable: true),
                    Kind = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ErrorCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false),
                    JsonData = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EXTLog", x => x.Id);
                    table.ForeignKey(
                        name: "FK_EXTLog_EXTExtract_ExtractId",
                        column: x => x.ExtractId,
                        principalTable: "EXTExtract",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "EXTTransform",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ExtractId = table.Column<int>(type: "int", nullable: false),
                    Category = table.Column<int>(type: "int", nullable: false),
                    RowNumber = table.Column<int>(type: "int", nullable: false),
                    FieldNameId = table.Column<int>(type: "int", nullable: false),
                    FieldValue = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EXTTransform", x => x.Id);
                    table.ForeignKey(
                        name: "FK_EXTTransform_EXTExtract_ExtractId",
                        column: x => x.ExtractId,
                        principalTable: "EXTExtract",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_EXTTransform_EXTFieldName_FieldNameId",
                        column: x => x.FieldNameId,
                        principalTable: "EXTFieldName",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSEvent",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EventTypeId = table.Column<int>(type: "int", nullable: false),
                    EventData = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TriggeredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TriggeredBy = table.Column<int>(type: "int", nullable: true),
                    ProxyId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSEvent", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSEvent_REFEventType_EventTypeId",
                        column: x => x.EventTypeId,
                        principalTable: "REFEventType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSRule_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    EventTypeId = table.Column<int>(type: "int", nullable: false),
                    EventCondition = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    JobId = table.Column<int>(type: "int", nullable: true),
                    Immediate = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSRule_History", x => x.HistoryId);
                    table.ForeignKey(
                        name: "FK_SYSRule_History_REFEventType_EventTypeId",
                        column: x => x.EventTypeId,
                        principalTable: "REFEventType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "REFLicenseToFeature",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LicenseId = table.Column<int>(type: "int", nullable: false),
                    FeatureId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFLicenseToFeature", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFLicenseToFeature_REFFeature_FeatureId",
                        column: x => x.FeatureId,
                        principalTable: "REFFeature",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_REFLicenseToFeature_REFLicense_LicenseId",
                        column: x => x.LicenseId,
                        principalTable: "REFLicense",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSEventOld",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CorrelId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    TypeRef = table.Column<int>(type: "int", nullable: false),
                    StatusRef = table.Column<int>(type: "int", nullable: false),
                    ErrorCode = table.Column<int>(type: "int", nullable: false),
                    Sender = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Receipient = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TemplateId = table.Column<int>(type: "int", nullable: true),
                    SentMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSEventOld", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSEventOld_REFTemplate_TemplateId",
                        column: x => x.TemplateId,
                        principalTable: "REFTemplate",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "REFThemeImage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Image = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Dimension = table.Column<int>(type: "int", nullable: false),
                    FixedValue = table.Column<int>(type: "int", nullable: false),
                    Margin = table.Column<int>(type: "int", nullable: false),
                    ThemeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFThemeImage", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFThemeImage_REFTheme_ThemeId",
                        column: x => x.ThemeId,
                        principalTable: "REFTheme",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SECPermissionLevelToPermission",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    PermissionLevelId = table.Column<int>(type: "int", nullable: false),
                    PermissionId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECPermissionLevelToPermission", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SECPermissionLevelToPermission_SECPermissionLevel_PermissionLevelId",
                        column: x => x.PermissionLevelId,
                        principalTable: "SECPermissionLevel",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SECPermissionLevelToPermission_SECPermission_PermissionId",
                        column: x => x.PermissionId,
                        principalTable: "SECPermission",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "REFLinkType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Title1 = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LinkedTitle1 = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Title2 = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LinkedTitle2 = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InternalRef = table.Column<int>(type: "int", nullable: false),
                    Direction = table.Column<int>(type: "int", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Subject1Id = table.Column<int>(type: "int", nullable: false),
                    Subject2Id = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFLinkType", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFLinkType_SECSubject_Subject1Id",
                        column: x => x.Subject1Id,
                        principalTable: "SECSubject",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_REFLinkType_SECSubject_Subject2Id",
                        column: x => x.Subject2Id,
                        principalTable: "SECSubject",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "REFSort",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    SubjectId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFSort", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFSort_SECSubject_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "SECSubject",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "REFType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nchar(3)", fixedLength: true, maxLength: 3, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SubjectId = table.Column<int>(type: "int", nullable: false),
                    BuiltIn = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    ReqAgreeNote = table.Column<bool>(type: "bit", nullable: false),
                    DeliverableOption = table.Column<int>(type: "int", nullable: false),
                    TargetOption = table.Column<int>(type: "int", nullable: false),
                    IndicatorOption = table.Column<int>(type: "int", nullable: false),
                    ClearDates = table.Column<bool>(type: "bit", nullable: false),
                    AutoClearDates = table.Column<bool>(type: "bit", nullable: false),
                    AutoLinkTypeId = table.Column<int>(type: "int", nullable: false),
                    IndLinkRequired = table.Column<bool>(type: "bit", nullable: false),
                    ManagersHidden = table.Column<bool>(type: "bit", nullable: false),
                    PeersHidden = table.Column<bool>(type: "bit", nullable: false),
                    Unlinkable = table.Column<bool>(type: "bit", nullable: false),
                    Mask = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFType", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFType_SECSubject_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "SECSubject",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSRule",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EventTypeId = table.Column<int>(type: "int", nullable: false),
                    EventCondition = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    JobId = table.Column<int>(type: "int", nullable: true),
                    Immediate = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSRule", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSRule_REFEventType_EventTypeId",
                        column: x => x.EventTypeId,
                        principalTable: "REFEventType",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SYSRule_SYSJob_JobId",
                        column: x => x.JobId,
                        principalTable: "SYSJob",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSReviewValue",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    FieldId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSReviewValue", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSReviewValue_SYSReviewField_FieldId",
                        column: x => x.FieldId,
                        principalTable: "SYSReviewField",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "AchTarget",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Value = table.Column<decimal>(type: "decimal(19,4)", precision: 19, scale: 4, nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    ConditionRef = table.Column<int>(type: "int", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchTarget", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AchTarget_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORNote",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Meta = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TypeId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORNote", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORNote_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "REFStatus",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Color = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Open = table.Column<bool>(type: "bit", nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    Achieved = table.Column<bool>(type: "bit", nullable: false),
                    ReqAgreeNote = table.Column<bool>(type: "bit", nullable: false),
                    Requires = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: true),
                    SubjectId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFStatus", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFStatus_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_REFStatus_SECSubject_SubjectId",
                        column: x => x.SubjectId,
                        principalTable: "SECSubject",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "REFTypeToLinkType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    Default = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTypeToLinkType", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFTypeToLinkType_REFLinkType_LinkTypeId",
                        column: x => x.LinkTypeId,
                        principalTable: "REFLinkType",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_REFTypeToLinkType_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SECAchByType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    IndDirection = table.Column<int>(type: "int", nullable: false),
                    IndDegree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECAchByType", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SECAchByType_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SECRoleToItemTypeToPermissionLevel",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    InheritanceRoleId = table.Column<int>(type: "int", nullable: false),
                    InheritanceLevel = table.Column<int>(type: "int", nullable: true),
                    InheritanceType = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    PermissionLevelId = table.Column<int>(type: "int", nullable: false),
                    PermissionMask = table.Column<int>(type: "int", nullable: false),
                    Direction = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SECRoleToItemTypeToPermissionLevel", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SECRoleToItemTypeToPermissionLevel_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SECRoleToItemTypeToPermissionLevel_SECPermissionLevel_PermissionLevelId",
                        column: x => x.PermissionLevelId,
                        principalTable: "SECPermissionLevel",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SECRoleToItemTypeToPermissionLevel_SECRole_InheritanceRoleId",
                        column: x => x.InheritanceRoleId,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SECRoleToItemTypeToPermissionLevel_SECRole_RoleId",
                        column: x => x.RoleId,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "RULActToExt",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    ExternalAddress = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToExt", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RULActToExt_REFAction_ActionId",
                        column: x => x.ActionId,
                        principalTable: "REFAction",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_RULActToExt_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "RULActToWho",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    WhoId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToWho", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RULActToWho_REFWho_WhoId",
                        column: x => x.WhoId,
                        principalTable: "REFWho",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_RULActToWho_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "RULEvtToWho",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    WhoId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULEvtToWho", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RULEvtToWho_REFWho_WhoId",
                        column: x => x.WhoId,
                        principalTable: "REFWho",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_RULEvtToWho_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSEventToRule",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    EventId = table.Column<int>(type: "int", nullable: false),
                    Handled = table.Column<bool>(type: "bit", nullable: false),
                    HandledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSEventToRule", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSEventToRule_SYSEvent_EventId",
                        column: x => x.EventId,
                        principalTable: "SYSEvent",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SYSEventToRule_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSRulToAct",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSRulToAct", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSRulToAct_REFAction_ActionId",
                        column: x => x.ActionId,
                        principalTable: "REFAction",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SYSRulToAct_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "AchDeliverableToAchTarget",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeliverableId = table.Column<int>(type: "int", nullable: false),
                    TargetId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchDeliverableToAchTarget", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AchDeliverableToAchTarget_AchDeliverable_DeliverableId",
                        column: x => x.DeliverableId,
                        principalTable: "AchDeliverable",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_AchDeliverableToAchTarget_AchTarget_TargetId",
                        column: x => x.TargetId,
                        principalTable: "AchTarget",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORNoteToAttachment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORNoteToAttachment", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORNoteToAttachment_CORAttachment_AttachmentId",
                        column: x => x.AttachmentId,
                        principalTable: "CORAttachment",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORNoteToAttachment_CORNote_NoteId",
                        column: x => x.NoteId,
                        principalTable: "CORNote",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "AchIndicator",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DueDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchIndicator", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AchIndicator_REFStatus_StatusId",
                        column: x => x.StatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAch",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(896)", maxLength: 896, nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NextDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    HideApproval = table.Column<bool>(type: "bit", nullable: false),
                    Agree = table.Column<bool>(type: "bit", nullable: false),
                    AgreeCount = table.Column<int>(type: "int", nullable: false),
                    PendingAgreeCount = table.Column<int>(type: "int", nullable: false),
                    Approve = table.Column<int>(type: "int", nullable: false),
                    Complete = table.Column<int>(type: "int", nullable: false),
                    Priority = table.Column<int>(type: "int", nullable: true),
                    Level = table.Column<int>(type: "int", nullable: false),
                    Confirm = table.Column<bool>(type: "bit", nullable: false),
                    WorkspaceId = table.Column<int>(type: "int", nullable: true),
                    OriginId = table.Column<int>(type: "int", nullable: true),
                    ImageId = table.Column<int>(type: "int", nullable: true),
                    ReviewStatusId = table.Column<int>(type: "int", nullable: true),
                    InReview = table.Column<bool>(type: "bit", nullable: false),
                    Review = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SuggestionCount = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAch", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAch_AchImage_ImageId",
                        column: x => x.ImageId,
                        principalTable: "AchImage",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAch_CORWorkspace_WorkspaceId",
                        column: x => x.WorkspaceId,
                        principalTable: "CORWorkspace",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAch_REFStatus_ReviewStatusId",
                        column: x => x.ReviewStatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAch_REFStatus_StatusId",
                        column: x => x.StatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAch_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORInd",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    FirstName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MiddleName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PreferredName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Prefix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Suffix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORInd", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORInd_REFStatus_StatusId",
                        column: x => x.StatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORInd_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "COROrg",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_COROrg", x => x.Id);
                    table.ForeignKey(
                        name: "FK_COROrg_REFStatus_StatusId",
                        column: x => x.StatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_COROrg_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORSignal",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    DetectedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ResolvedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Confidence = table.Column<decimal>(type: "decimal(5,2)", precision: 5, scale: 2, nullable: true),
                    Explanation = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SmartExplanation = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SmartContext = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORSignal", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORSignal_REFSignalType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFSignalType",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CORSignal_REFStatus_StatusId",
                        column: x => x.StatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "REFTypeToStatus",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_REFTypeToStatus", x => x.Id);
                    table.ForeignKey(
                        name: "FK_REFTypeToStatus_REFStatus_StatusId",
                        column: x => x.StatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_REFTypeToStatus_REFType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFType",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "AchIndicatorToNote",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndicatorId = table.Column<int>(type: "int", nullable: false),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchIndicatorToNote", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AchIndicatorToNote_AchIndicator_IndicatorId",
                        column: x => x.IndicatorId,
                        principalTable: "AchIndicator",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_AchIndicatorToNote_CORNote_NoteId",
                        column: x => x.NoteId,
                        principalTable: "CORNote",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "AchApprove",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    AchHistoryVersion = table.Column<int>(type: "int", nullable: false),
                    FieldName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    FieldValue = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ApproveStatus = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AchApprove", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AchApprove_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAch",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ChildId = table.Column<int>(type: "int", nullable: false),
                    ParentId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAch", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToAch_CORAch_ChildId",
                        column: x => x.ChildId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToAch_CORAch_ParentId",
                        column: x => x.ParentId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAch_Inheritance",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Ach1Id = table.Column<int>(type: "int", nullable: false),
                    Ach2Id = table.Column<int>(type: "int", nullable: false),
                    Direction = table.Column<int>(type: "int", nullable: false),
                    Degree = table.Column<int>(type: "int", nullable: false),
                    Path = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAch_Inheritance", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToAch_Inheritance_CORAch_Ach1Id",
                        column: x => x.Ach1Id,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToAch_Inheritance_CORAch_Ach2Id",
                        column: x => x.Ach2Id,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAchDeliverable",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    DeliverableId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAchDeliverable", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToAchDeliverable_AchDeliverable_DeliverableId",
                        column: x => x.DeliverableId,
                        principalTable: "AchDeliverable",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToAchDeliverable_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAchIndicator",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    IndicatorId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAchIndicator", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToAchIndicator_AchIndicator_IndicatorId",
                        column: x => x.IndicatorId,
                        principalTable: "AchIndicator",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToAchIndicator_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToAttachment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToAttachment", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToAttachment_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToAttachment_CORAttachment_AttachmentId",
                        column: x => x.AttachmentId,
                        principalTable: "CORAttachment",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToNote",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToNote", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToNote_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToNote_CORNote_NoteId",
                        column: x => x.NoteId,
                        principalTable: "CORNote",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToObject",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    ObjectId = table.Column<int>(type: "int", nullable: false),
                    Guid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToObject", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToObject_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToObject_CORObject_ObjectId",
                        column: x => x.ObjectId,
                        principalTable: "CORObject",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToSuggestion",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    SuggestionId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToSuggestion", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToSuggestion_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToSuggestion_REFSuggestion_SuggestionId",
                        column: x => x.SuggestionId,
                        principalTable: "REFSuggestion",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSNotify",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OccuredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "varbinary(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSNotify", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSNotify_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAccount",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Login = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PasswordTemporary = table.Column<bool>(type: "bit", nullable: false),
                    PasswordExpire = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false),
                    IgnoreEtl = table.Column<bool>(type: "bit", nullable: false),
                    EtlIssue = table.Column<bool>(type: "bit", nullable: false),
                    Highlights = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RemindLater = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    FailedSignInAttemptTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    FailedSignInAttempts = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    LockoutStartTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PermanentLockout = table.Column<bool>(type: "bit", nullable: false, defaultValue: false),
                    MfaSecret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MfaAttemptTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    MfaConfigured = table.Column<bool>(type: "bit", nullable: false),
                    ManualLockTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RaldedexStatus = table.Column<int>(type: "int", nullable: false),
                    LiveDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LiveDateRequiresApproval = table.Column<bool>(type: "bit", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: true),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccount", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAccount_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAccount_SECRole_RoleId",
                        column: x => x.RoleId,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToInd",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    PermissionLevelId = table.Column<int>(type: "int", nullable: false),
                    PermissionLevelMask = table.Column<int>(type: "int", nullable: false),
                    PermissionMask = table.Column<int>(type: "int", nullable: false),
                    MinEffort = table.Column<int>(type: "int", nullable: true),
                    MaxEffort = table.Column<int>(type: "int", nullable: true),
                    Incentive = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToInd", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToInd_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToInd_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToInd_SECPermissionLevel_PermissionLevelId",
                        column: x => x.PermissionLevelId,
                        principalTable: "SECPermissionLevel",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAchToInd_SECRole_RoleId",
                        column: x => x.RoleId,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORIndToAttachment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToAttachment", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORIndToAttachment_CORAttachment_AttachmentId",
                        column: x => x.AttachmentId,
                        principalTable: "CORAttachment",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToAttachment_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORIndToDepartment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DepartmentId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToDepartment", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORIndToDepartment_CORDepartment_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "CORDepartment",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToDepartment_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToDepartment_SECRole_RoleId",
                        column: x => x.RoleId,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORIndToInd",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ChildId = table.Column<int>(type: "int", nullable: false),
                    ParentId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToInd", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORIndToInd_CORInd_ChildId",
                        column: x => x.ChildId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_CORInd_ParentId",
                        column: x => x.ParentId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_SECRole_RoleId",
                        column: x => x.RoleId,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORIndToInd_Access",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Ind1Id = table.Column<int>(type: "int", nullable: false),
                    Ind2Id = table.Column<int>(type: "int", nullable: false),
                    Degree = table.Column<int>(type: "int", nullable: false),
                    ManagerId = table.Column<int>(type: "int", nullable: true),
                    CorrelationName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Reason = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToInd_Access", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Access_CORInd_Ind1Id",
                        column: x => x.Ind1Id,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Access_CORInd_Ind2Id",
                        column: x => x.Ind2Id,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Access_CORInd_ManagerId",
                        column: x => x.ManagerId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORIndToInd_Inheritance",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Ind1Id = table.Column<int>(type: "int", nullable: false),
                    Ind2Id = table.Column<int>(type: "int", nullable: false),
                    Direction = table.Column<int>(type: "int", nullable: false),
                    Degree = table.Column<int>(type: "int", nullable: false),
                    Path = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToInd_Inheritance", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Inheritance_CORInd_Ind1Id",
                        column: x => x.Ind1Id,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Inheritance_CORInd_Ind2Id",
                        column: x => x.Ind2Id,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORIndToInd_Security_Old",
                columns: table => new
                {
                    Ind1Id = table.Column<int>(type: "int", nullable: false),
                    Ind2Id = table.Column<int>(type: "int", nullable: false),
                    Role1Id = table.Column<int>(type: "int", nullable: false),
                    Role2Id = table.Column<int>(type: "int", nullable: false),
                    EffectivePermission1 = table.Column<int>(type: "int", nullable: false),
                    EffectivePermission2 = table.Column<int>(type: "int", nullable: false),
                    LinkTypeId = table.Column<int>(type: "int", nullable: true),
                    LinkSource = table.Column<int>(type: "int", nullable: false),
                    Multilink = table.Column<int>(type: "int", nullable: false),
                    LinkCount = table.Column<int>(type: "int", nullable: false),
                    Level = table.Column<int>(type: "int", nullable: false),
                    Degree = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToInd_Security_Old", x => new { x.Ind1Id, x.Ind2Id });
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Security_Old_CORInd_Ind1Id",
                        column: x => x.Ind1Id,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Security_Old_CORInd_Ind2Id",
                        column: x => x.Ind2Id,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Security_Old_REFLinkType_LinkTypeId",
                        column: x => x.LinkTypeId,
                        principalTable: "REFLinkType",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Security_Old_SECRole_Role1Id",
                        column: x => x.Role1Id,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToInd_Security_Old_SECRole_Role2Id",
                        column: x => x.Role2Id,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "IndProxy",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    ProxyIndId = table.Column<int>(type: "int", nullable: false),
                    Reports = table.Column<int>(type: "int", nullable: false),
                    InheritIndId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IndProxy", x => x.Id);
                    table.ForeignKey(
                        name: "FK_IndProxy_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_IndProxy_CORInd_InheritIndId",
                        column: x => x.InheritIndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_IndProxy_CORInd_ProxyIndId",
                        column: x => x.ProxyIndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "RULActToInd",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToInd", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RULActToInd_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_RULActToInd_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "RULEvtToInd",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULEvtToInd", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RULEvtToInd_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_RULEvtToInd_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSNotification",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Count = table.Column<int>(type: "int", nullable: false),
                    Date = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSNotification", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSNotification_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORIndToOrg",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IndId = table.Column<int>(type: "int", nullable: false),
                    OrgId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORIndToOrg", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORIndToOrg_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToOrg_COROrg_OrgId",
                        column: x => x.OrgId,
                        principalTable: "COROrg",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORIndToOrg_SECRole_RoleId",
                        column: x => x.RoleId,
                        principalTable: "SECRole",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAchToSignal",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SignalId = table.Column<int>(type: "int", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAchToSignal", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAchToSignal_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CORAchToSignal_CORSignal_SignalId",
                        column: x => x.SignalId,
                        principalTable: "CORSignal",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CORSignalToSource",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SignalId = table.Column<int>(type: "int", nullable: false),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORSignalToSource", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORSignalToSource_CORSignal_SignalId",
                        column: x => x.SignalId,
                        principalTable: "CORSignal",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SignalEvidence",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SignalId = table.Column<int>(type: "int", nullable: false),
                    TypeId = table.Column<int>(type: "int", nullable: false),
                    RefId = table.Column<int>(type: "int", nullable: false),
                    RefTable = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    Reason = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignalEvidence", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SignalEvidence_CORSignal_SignalId",
                        column: x => x.SignalId,
                        principalTable: "CORSignal",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SignalEvidence_REFEvidenceType_TypeId",
                        column: x => x.TypeId,
                        principalTable: "REFEvidenceType",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AccountIdentity",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Identity = table.Column<string>(type: "nvarchar(400)", maxLength: 400, nullable: false),
                    Active = table.Column<bool>(type: "bit", nullable: false, defaultValue: true),
                    Exclusive = table.Column<bool>(type: "bit", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    AuthenticatorId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountIdentity", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AccountIdentity_AccountAuthenticator_AuthenticatorId",
                        column: x => x.AuthenticatorId,
                        principalTable: "AccountAuthenticator",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_AccountIdentity_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "AccountSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    InternalRef = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DefaultId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountSetting", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AccountSetting_AccountDefaultSetting_DefaultId",
                        column: x => x.DefaultId,
                        principalTable: "AccountDefaultSetting",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_AccountSetting_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToDevice",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeviceId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToDevice", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAccountToDevice_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAccountToDevice_SYSDevice_DeviceId",
                        column: x => x.DeviceId,
                        principalTable: "SYSDevice",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToLicense",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LicenseId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToLicense", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAccountToLicense_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAccountToLicense_REFLicense_LicenseId",
                        column: x => x.LicenseId,
                        principalTable: "REFLicense",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToLicenseToFeature",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LicenseId = table.Column<int>(type: "int", nullable: false),
                    FeatureId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToLicenseToFeature", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAccountToLicenseToFeature_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAccountToLicenseToFeature_REFFeature_FeatureId",
                        column: x => x.FeatureId,
                        principalTable: "REFFeature",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAccountToLicenseToFeature_REFLicense_LicenseId",
                        column: x => x.LicenseId,
                        principalTable: "REFLicense",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORAccountToNotification",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NotificationId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Read = table.Column<bool>(type: "bit", nullable: false),
                    Dismissed = table.Column<bool>(type: "bit", nullable: false),
                    Flagged = table.Column<bool>(type: "bit", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORAccountToNotification", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORAccountToNotification_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORAccountToNotification_SYSNotify_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "SYSNotify",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "CORSupport",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Platform = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CategoryId = table.Column<int>(type: "int", nullable: false),
                    StatusId = table.Column<int>(type: "int", nullable: true),
                    AppLog = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CORSupport", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CORSupport_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORSupport_REFStatus_StatusId",
                        column: x => x.StatusId,
                        principalTable: "REFStatus",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CORSupport_REFSupportCategory_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "REFSupportCategory",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "EXTUserToAccount",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InternalId = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EXTUserToAccount", x => x.Id);
                    table.ForeignKey(
                        name: "FK_EXTUserToAccount_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "RULActToAcc",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    AccId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RULActToAcc", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RULActToAcc_CORAccount_AccId",
                        column: x => x.AccId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_RULActToAcc_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSAlert",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    DeviceId = table.Column<int>(type: "int", nullable: false),
                    Count = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSAlert", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSAlert_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SYSAlert_SYSDevice_DeviceId",
                        column: x => x.DeviceId,
                        principalTable: "SYSDevice",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSCompletedAction",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    ActData = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Output = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompletedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IndId = table.Column<int>(type: "int", nullable: true),
                    AccId = table.Column<int>(type: "int", nullable: true),
                    Recipient = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSCompletedAction", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSCompletedAction_CORAccount_AccId",
                        column: x => x.AccId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SYSCompletedAction_CORInd_IndId",
                        column: x => x.IndId,
                        principalTable: "CORInd",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SYSCompletedAction_REFAction_ActionId",
                        column: x => x.ActionId,
                        principalTable: "REFAction",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SYSCompletedAction_SYSRule_RuleId",
                        column: x => x.RuleId,
                        principalTable: "SYSRule",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSNew",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Receipt = table.Column<bool>(type: "bit", nullable: false),
                    ReceiptDevice = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSNew", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSNew_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateTable(
                name: "SYSPasswordReset",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Guid = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Expires = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SYSPasswordReset", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SYSPasswordReset_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateIndex(
                name: "IX_AccountIdentity_AccountId",
                table: "AccountIdentity",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_AccountIdentity_AuthenticatorId",
                table: "AccountIdentity",
                column: "AuthenticatorId");

            migrationBuilder.CreateIndex(
                name: "IX_AuthenticatorIdentityUnique",
                table: "AccountIdentity",
                columns: new[] { "Identity", "AuthenticatorId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AccountSetting_AccountId",
                table: "AccountSetting",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_AccountSetting_DefaultId",
                table: "AccountSetting",
                column: "DefaultId");

            migrationBuilder.CreateIndex(
                name: "IX_AchApprove_AchId",
                table: "AchApprove",
                column: "AchId");

            migrationBuilder.CreateIndex(
                name: "IX_AchDeliverableToAchTarget_TargetId",
                table: "AchDeliverableToAchTarget",
                column: "TargetId");

            migrationBuilder.CreateIndex(
                name: "IX_AchDeliverableToAchTargetLink",
                table: "AchDeliverableToAchTarget",
                columns: new[] { "DeliverableId", "TargetId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AchIndicator_StatusId",
                table: "AchIndicator",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "IX_AchIndicatorToNote_NoteId",
                table: "AchIndicatorToNote",
                column: "NoteId");

            migrationBuilder.CreateIndex(
                name: "IX_IndicatorToNoteLink",
                table: "AchIndicatorToNote",
                columns: new[] { "IndicatorId", "NoteId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AchTarget_TypeId",
                table: "AchTarget",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_AccName",
                table: "CORAccount",
                column: "Login",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAccount_RoleId",
                table: "CORAccount",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "IX_IndId",
                table: "CORAccount",
                column: "IndId",
                unique: true,
                filter: "[IndId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_AccToDeviceLink",
                table: "CORAccountToDevice",
                columns: new[] { "DeviceId", "AccountId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAccountToDevice_AccountId",
                table: "CORAccountToDevice",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAccountToLicense_AccountId",
                table: "CORAccountToLicense",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_LicToAccLink",
                table: "CORAccountToLicense",
                columns: new[] { "LicenseId", "AccountId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAccountToLicenseToFeature_AccountId",
                table: "CORAccountToLicenseToFeature",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAccountToLicenseToFeature_FeatureId",
                table: "CORAccountToLicenseToFeature",
                column: "FeatureId");

            migrationBuilder.CreateIndex(
                name: "IX_LicToFtrToAccLink",
                table: "CORAccountToLicenseToFeature",
                columns: new[] { "LicenseId", "FeatureId", "AccountId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AccToNotificationLink",
                table: "CORAccountToNotification",
                columns: new[] { "NotificationId", "AccountId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAccountToNotification_AccountId",
                table: "CORAccountToNotification",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAch_ImageId",
                table: "CORAch",
                column: "ImageId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAch_ReviewStatusId",
                table: "CORAch",
                column: "ReviewStatusId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAch_StatusId",
                table: "CORAch",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAch_TypeId",
                table: "CORAch",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAch_WorkspaceId",
                table: "CORAch",
                column: "WorkspaceId");

            migrationBuilder.CreateIndex(
                name: "IX_EndDate",
                table: "CORAch",
                column: "EndDate");

            migrationBuilder.CreateIndex(
                name: "IX_Title",
                table: "CORAch",
                column: "Title");

            migrationBuilder.CreateIndex(
                name: "IX_AchToAchLink",
                table: "CORAchToAch",
                columns: new[] { "ChildId", "ParentId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToAch_ParentId",
                table: "CORAchToAch",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToAch_Inheritance_Ach1Id",
                table: "CORAchToAch_Inheritance",
                column: "Ach1Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToAch_Inheritance_Ach2Id",
                table: "CORAchToAch_Inheritance",
                column: "Ach2Id");

            migrationBuilder.CreateIndex(
                name: "IX_AchToAchDeliverableLink",
                table: "CORAchToAchDeliverable",
                columns: new[] { "AchId", "DeliverableId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToAchDeliverable_DeliverableId",
                table: "CORAchToAchDeliverable",
                column: "DeliverableId");

            migrationBuilder.CreateIndex(
                name: "IX_AchToAchIndicatorLink",
                table: "CORAchToAchIndicator",
                columns: new[] { "AchId", "IndicatorId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToAchIndicator_IndicatorId",
                table: "CORAchToAchIndicator",
                column: "IndicatorId");

            migrationBuilder.CreateIndex(
                name: "IX_AchToAttLink",
                table: "CORAchToAttachment",
                columns: new[] { "AchId", "AttachmentId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToAttachment_AttachmentId",
                table: "CORAchToAttachment",
                column: "AttachmentId");

            migrationBuilder.CreateIndex(
                name: "IX_AchToIndLink",
                table: "CORAchToInd",
                columns: new[] { "AchId", "IndId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToInd_IndId",
                table: "CORAchToInd",
                column: "IndId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToInd_PermissionLevelId",
                table: "CORAchToInd",
                column: "PermissionLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToInd_RoleId",
                table: "CORAchToInd",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "IX_AchToNoteLink",
                table: "CORAchToNote",
                columns: new[] { "AchId", "NoteId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToNote_NoteId",
                table: "CORAchToNote",
                column: "NoteId");

            migrationBuilder.CreateIndex(
                name: "IX_AchToObjectLink",
                table: "CORAchToObject",
                columns: new[] { "AchId", "ObjectId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToObject_ObjectId",
                table: "CORAchToObject",
                column: "ObjectId");

            migrationBuilder.CreateIndex(
                name: "IX_Guid",
                table: "CORAchToObject",
                column: "Guid",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToSignal_AchId",
                table: "CORAchToSignal",
                column: "AchId");

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToSignal_SignalId",
                table: "CORAchToSignal",
                column: "SignalId");

            migrationBuilder.CreateIndex(
                name: "IX_AchToSuggestionLink",
                table: "CORAchToSuggestion",
                columns: new[] { "AchId", "SuggestionId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORAchToSuggestion_SuggestionId",
                table: "CORAchToSuggestion",
                column: "SuggestionId");

            migrationBuilder.CreateIndex(
                name: "IX_CORInd_StatusId",
                table: "CORInd",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "IX_CORInd_TypeId",
                table: "CORInd",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToAttachment_AttachmentId",
                table: "CORIndToAttachment",
                column: "AttachmentId");

            migrationBuilder.CreateIndex(
                name: "IX_IndToAttLink",
                table: "CORIndToAttachment",
                columns: new[] { "IndId", "AttachmentId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToDepartment_IndId",
                table: "CORIndToDepartment",
                column: "IndId");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToDepartment_RoleId",
                table: "CORIndToDepartment",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "IX_DepToIndLink",
                table: "CORIndToDepartment",
                columns: new[] { "DepartmentId", "IndId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_ParentId",
                table: "CORIndToInd",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_RoleId",
                table: "CORIndToInd",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "IX_IndToIndLink",
                table: "CORIndToInd",
                columns: new[] { "ChildId", "ParentId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Access_Ind1Id",
                table: "CORIndToInd_Access",
                column: "Ind1Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Access_Ind2Id",
                table: "CORIndToInd_Access",
                column: "Ind2Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Access_ManagerId",
                table: "CORIndToInd_Access",
                column: "ManagerId");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Inheritance_Ind1Id",
                table: "CORIndToInd_Inheritance",
                column: "Ind1Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Inheritance_Ind2Id",
                table: "CORIndToInd_Inheritance",
                column: "Ind2Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Security_Old_Ind2Id",
                table: "CORIndToInd_Security_Old",
                column: "Ind2Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Security_Old_LinkTypeId",
                table: "CORIndToInd_Security_Old",
                column: "LinkTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Security_Old_Role1Id",
                table: "CORIndToInd_Security_Old",
                column: "Role1Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToInd_Security_Old_Role2Id",
                table: "CORIndToInd_Security_Old",
                column: "Role2Id");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToOrg_OrgId",
                table: "CORIndToOrg",
                column: "OrgId");

            migrationBuilder.CreateIndex(
                name: "IX_CORIndToOrg_RoleId",
                table: "CORIndToOrg",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "IX_IndToOrgLink",
                table: "CORIndToOrg",
                columns: new[] { "IndId", "OrgId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CORNote_TypeId",
                table: "CORNote",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CORNoteToAttachment_AttachmentId",
                table: "CORNoteToAttachment",
                column: "AttachmentId");

            migrationBuilder.CreateIndex(
                name: "IX_NoteToAttachmentLink",
                table: "CORNoteToAttachment",
                columns: new[] { "NoteId", "AttachmentId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Guid",
                table: "CORObject",
                column: "Guid",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_COROrg_StatusId",
                table: "COROrg",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "IX_COROrg_TypeId",
                table: "COROrg",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CORSignal_DetectedAt",
                table: "CORSignal",
                column: "DetectedAt");

            migrationBuilder.CreateIndex(
                name: "IX_CORSignal_StatusId",
                table: "CORSignal",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "IX_CORSignal_TypeId",
                table: "CORSignal",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CORSignalToSource_SignalId",
                table: "CORSignalToSource",
                column: "SignalId");

            migrationBuilder.CreateIndex(
                name: "IX_CORSignalToSource_SourceId",
                table: "CORSignalToSource",
                column: "SourceId");

            migrationBuilder.CreateIndex(
                name: "IX_CORSupport_AccountId",
                table: "CORSupport",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_CORSupport_CategoryId",
                table: "CORSupport",
                column: "CategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_CORSupport_StatusId",
                table: "CORSupport",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "UIX_CORWorkspace_Production",
                table: "CORWorkspace",
                column: "Production",
                unique: true,
                filter: "Production = 1");

            migrationBuilder.CreateIndex(
                name: "IX_FieldName",
                table: "EXTFieldName",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_EXTLog_ExtractId",
                table: "EXTLog",
                column: "ExtractId");

            migrationBuilder.CreateIndex(
                name: "IX_EXTTransform_ExtractId",
                table: "EXTTransform",
                column: "ExtractId");

            migrationBuilder.CreateIndex(
                name: "IX_EXTTransform_FieldNameId",
                table: "EXTTransform",
                column: "FieldNameId");

            migrationBuilder.CreateIndex(
                name: "IX_AccountId",
                table: "EXTUserToAccount",
                column: "AccountId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_InternalId",
                table: "EXTUserToAccount",
                column: "InternalId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_IndProxy",
                table: "IndProxy",
                columns: new[] { "IndId", "ProxyIndId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_IndProxy_InheritIndId",
                table: "IndProxy",
                column: "InheritIndId");

            migrationBuilder.CreateIndex(
                name: "IX_IndProxy_ProxyIndId",
                table: "IndProxy",
                column: "ProxyIndId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionInternalId",
                table: "REFAction",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_EventTypInternalId",
                table: "REFEventType",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "UX_REFEvidenceType_InternalRef",
                table: "REFEvidenceType",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_FavInternalId",
                table: "REFFavorite",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_FavInternalId",
                table: "REFFavorite_Old",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_FtrInternalId",
                table: "REFFeature",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_LicInternalId",
                table: "REFLicense",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_LicToFtrLink",
                table: "REFLicenseToFeature",
                columns: new[] { "LicenseId", "FeatureId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_REFLicenseToFeature_FeatureId",
                table: "REFLicenseToFeature",
                column: "FeatureId");

            migrationBuilder.CreateIndex(
                name: "IX_REFLinkType_Subject1Id",
                table: "REFLinkType",
                column: "Subject1Id");

            migrationBuilder.CreateIndex(
                name: "IX_REFLinkType_Subject2Id",
                table: "REFLinkType",
                column: "Subject2Id");

            migrationBuilder.CreateIndex(
                name: "IX_SettingInternalId",
                table: "REFSetting",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "UX_REFSignalType_InternalRef",
                table: "REFSignalType",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_REFSort_SubjectId",
                table: "REFSort",
                column: "SubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_SortInternalId",
                table: "REFSort",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_REFStatus_SubjectId",
                table: "REFStatus",
                column: "SubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_REFStatus_TypeId",
                table: "REFStatus",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_StaInternalId",
                table: "REFStatus",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SuggestionInternalId",
                table: "REFSuggestion",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CatInternalId",
                table: "REFSupportCategory",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TemInternalId",
                table: "REFTemplate",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TheInternalId",
                table: "REFTheme",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_InternalRefThemeId",
                table: "REFThemeImage",
                columns: new[] { "InternalRef", "ThemeId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_REFThemeImage_ThemeId",
                table: "REFThemeImage",
                column: "ThemeId");

            migrationBuilder.CreateIndex(
                name: "IX_REFType_SubjectId",
                table: "REFType",
                column: "SubjectId");

            migrationBuilder.CreateIndex(
                name: "IX_TypInternalId",
                table: "REFType",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_REFTypeToLinkType_LinkTypeId",
                table: "REFTypeToLinkType",
                column: "LinkTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_TypeToLinkTypeLink",
                table: "REFTypeToLinkType",
                columns: new[] { "TypeId", "LinkTypeId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_REFTypeToStatus_StatusId",
                table: "REFTypeToStatus",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "IX_TypeToStatusLink",
                table: "REFTypeToStatus",
                columns: new[] { "TypeId", "StatusId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_WhoInternalId",
                table: "REFWho",
                column: "InternalRef",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_RULActToAcc_AccId",
                table: "RULActToAcc",
                column: "AccId");

            migrationBuilder.CreateIndex(
                name: "IX_RULActToAcc_RuleId",
                table: "RULActToAcc",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_RULActToExt_ActionId",
                table: "RULActToExt",
                column: "ActionId");

            migrationBuilder.CreateIndex(
                name: "IX_RULActToExt_RuleId",
                table: "RULActToExt",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_RULActToInd_IndId",
                table: "RULActToInd",
                column: "IndId");

            migrationBuilder.CreateIndex(
                name: "IX_RULActToInd_RuleId",
                table: "RULActToInd",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_RULActToWho_RuleId",
                table: "RULActToWho",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_RULActToWho_WhoId",
                table: "RULActToWho",
                column: "WhoId");

            migrationBuilder.CreateIndex(
                name: "IX_RULEvtToInd_IndId",
                table: "RULEvtToInd",
                column: "IndId");

            migrationBuilder.CreateIndex(
                name: "IX_RULEvtToInd_RuleId",
                table: "RULEvtToInd",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_RULEvtToWho_RuleId",
                table: "RULEvtToWho",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_RULEvtToWho_WhoId",
                table: "RULEvtToWho",
                column: "WhoId");

            migrationBuilder.CreateIndex(
                name: "IX_SECAchByType_TypeId",
                table: "SECAchByType",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_PermLvlToPerm",
                table: "SECPermissionLevelToPermission",
                columns: new[] { "PermissionLevelId", "PermissionId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SECPermissionLevelToPermission_PermissionId",
                table: "SECPermissionLevelToPermission",
                column: "PermissionId");

            migrationBuilder.CreateIndex(
                name: "IX_SECRoleToItemTypeToPermissionLevel_InheritanceRoleId",
                table: "SECRoleToItemTypeToPermissionLevel",
                column: "InheritanceRoleId");

            migrationBuilder.CreateIndex(
                name: "IX_SECRoleToItemTypeToPermissionLevel_PermissionLevelId",
                table: "SECRoleToItemTypeToPermissionLevel",
                column: "PermissionLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_SECRoleToItemTypeToPermissionLevel_RoleId",
                table: "SECRoleToItemTypeToPermissionLevel",
                column: "RoleId");

            migrationBuilder.CreateIndex(
                name: "IX_SECRoleToItemTypeToPermissionLevel_TypeId",
                table: "SECRoleToItemTypeToPermissionLevel",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_SignalEvidence_RefTable_RefId",
                table: "SignalEvidence",
                columns: new[] { "RefTable", "RefId" });

            migrationBuilder.CreateIndex(
                name: "IX_SignalEvidence_SignalId",
                table: "SignalEvidence",
                column: "SignalId");

            migrationBuilder.CreateIndex(
                name: "IX_SignalEvidence_TypeId",
                table: "SignalEvidence",
                column: "TypeId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSAlert_AccountId",
                table: "SYSAlert",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSAlert_DeviceId",
                table: "SYSAlert",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSCompletedAction_AccId",
                table: "SYSCompletedAction",
                column: "AccId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSCompletedAction_ActionId",
                table: "SYSCompletedAction",
                column: "ActionId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSCompletedAction_IndId",
                table: "SYSCompletedAction",
                column: "IndId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSCompletedAction_RuleId",
                table: "SYSCompletedAction",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSEvent_EventTypeId",
                table: "SYSEvent",
                column: "EventTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSEventOld_TemplateId",
                table: "SYSEventOld",
                column: "TemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSEventToRule_EventId",
                table: "SYSEventToRule",
                column: "EventId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSEventToRule_RuleId",
                table: "SYSEventToRule",
                column: "RuleId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSNew_AccountId",
                table: "SYSNew",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSNotification_IndId",
                table: "SYSNotification",
                column: "IndId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSNotify_AchId",
                table: "SYSNotify",
                column: "AchId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSPasswordReset_AccountId",
                table: "SYSPasswordReset",
                column: "AccountId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSReviewValue_FieldId",
                table: "SYSReviewValue",
                column: "FieldId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSRule_EventTypeId",
                table: "SYSRule",
                column: "EventTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSRule_JobId",
                table: "SYSRule",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSRule_History_EventTypeId",
                table: "SYSRule_History",
                column: "EventTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSRulToAct_ActionId",
                table: "SYSRulToAct",
                column: "ActionId");

            migrationBuilder.CreateIndex(
                name: "IX_SYSRulToAct_RuleId",
                table: "SYSRulToAct",
                column: "RuleId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AccountAuthenticator_History");

            migrationBuilder.DropTable(
                name: "AccountDefaultSetting_History");

            migrationBuilder.DropTable(
                name: "AccountIdentity");

            migrationBuilder.DropTable(
                name: "AccountIdentity_History");

            migrationBuilder.DropTable(
                name: "AccountSetting");

            migrationBuilder.DropTable(
                name: "AccountSetting_History");

            migrationBuilder.DropTable(
                name: "AchApprove");

            migrationBuilder.DropTable(
                name: "AchApprove_History");

            migrationBuilder.DropTable(
                name: "AchDeliverable_History");

            migrationBuilder.DropTable(
                name: "AchDeliverableToAchTarget");

            migrationBuilder.DropTable(
                name: "AchDeliverableToAchTarget_History");

            migrationBuilder.DropTable(
                name: "AchImage_History");

            migrationBuilder.DropTable(
                name: "AchIndicator_History");

            migrationBuilder.DropTable(
                name: "AchIndicatorToNote");

            migrationBuilder.DropTable(
                name: "AchIndicatorToNote_History");

            migrationBuilder.DropTable(
                name: "AchTarget_History");

            migrationBuilder.DropTable(
                name: "CORAccount_History");

            migrationBuilder.DropTable(
                name: "CORAccountToDevice");

            migrationBuilder.DropTable(
                name: "CORAccountToDevice_History");

            migrationBuilder.DropTable(
                name: "CORAccountToLicense");

            migrationBuilder.DropTable(
                name: "CORAccountToLicense_History");

            migrationBuilder.DropTable(
                name: "CORAccountToLicenseToFeature");

            migrationBuilder.DropTable(
                name: "CORAccountToLicenseToFeature_History");

            migrationBuilder.DropTable(
                name: "CORAccountToNotification");

            migrationBuilder.DropTable(
                name: "CORAccountToNotification_History");

            migrationBuilder.DropTable(
                name: "CORAch_History");

            migrationBuilder.DropTable(
                name: "CORAchToAch");

            migrationBuilder.DropTable(
                name: "CORAchToAch_History");

            migrationBuilder.DropTable(
                name: "CORAchToAch_Inheritance");

            migrationBuilder.DropTable(
                name: "CORAchToAchDeliverable");

            migrationBuilder.DropTable(
                name: "CORAchToAchDeliverable_History");

            migrationBuilder.DropTable(
                name: "CORAchToAchIndicator");

            migrationBuilder.DropTable(
                name: "CORAchToAchIndicator_History");

            migrationBuilder.DropTable(
                name: "CORAchToAttachment");

            migrationBuilder.DropTable(
                name: "CORAchToAttachment_History");

            migrationBuilder.DropTable(
                name: "CORAchToInd");

            migrationBuilder.DropTable(
                name: "CORAchToInd_History");

            migrationBuilder.DropTable(
                name: "CORAchToNote");

            migrationBuilder.DropTable(
                name: "CORAchToNote_History");

            migrationBuilder.DropTable(
                name: "CORAchToObject");

            migrationBuilder.DropTable(
                name: "CORAchToObject_History");

            migrationBuilder.DropTable(
                name: "CORAchToSignal");

            migrationBuilder.DropTable(
                name: "CORAchToSignal_History");

            migrationBuilder.DropTable(
                name: "CORAchToSuggestion");

            migrationBuilder.DropTable(
                name: "CORAchToSuggestion_History");

            migrationBuilder.DropTable(
                name: "CORAttachment_History");

            migrationBuilder.DropTable(
                name: "CORDepartment_History");

            migrationBuilder.DropTable(
                name: "CORInd_History");

            migrationBuilder.DropTable(
                name: "CORIndToAttachment");

            migrationBuilder.DropTable(
                name: "CORIndToAttachment_History");

            migrationBuilder.DropTable(
                name: "CORIndToDepartment");

            migrationBuilder.DropTable(
                name: "CORIndToDepartment_History");

            migrationBuilder.DropTable(
                name: "CORIndToInd");

            migrationBuilder.DropTable(
                name: "CORIndToInd_Access");

            migrationBuilder.DropTable(
                name: "CORIndToInd_AccessHistory");

            migrationBuilder.DropTable(
                name: "CORIndToInd_History");

            migrationBuilder.DropTable(
                name: "CORIndToInd_Inheritance");

            migrationBuilder.DropTable(
                name: "CORIndToInd_Security_Old");

            migrationBuilder.DropTable(
                name: "CORIndToInd_SecurityHistory_Old");

            migrationBuilder.DropTable(
                name: "CORIndToOrg");

            migrationBuilder.DropTable(
                name: "CORIndToOrg_History");

            migrationBuilder.DropTable(
                name: "CORNote_History");

            migrationBuilder.DropTable(
                name: "CORNoteToAttachment");

            migrationBuilder.DropTable(
                name: "CORNoteToAttachment_History");

            migrationBuilder.DropTable(
                name: "CORObject_History");

            migrationBuilder.DropTable(
                name: "COROrg_History");

            migrationBuilder.DropTable(
                name: "CORSignal_History");

            migrationBuilder.DropTable(
                name: "CORSignalToSource");

            migrationBuilder.DropTable(
                name: "CORSignalToSource_History");

            migrationBuilder.DropTable(
                name: "CORSupport");

            migrationBuilder.DropTable(
                name: "CORSupport_History");

            migrationBuilder.DropTable(
                name: "CORWorkspace_History");

            migrationBuilder.DropTable(
                name: "EXTLog");

            migrationBuilder.DropTable(
                name: "EXTTransform");

            migrationBuilder.DropTable(
                name: "EXTUserToAccount");

            migrationBuilder.DropTable(
                name: "EXTUserToAccount_History");

            migrationBuilder.DropTable(
                name: "IndProxy");

            migrationBuilder.DropTable(
                name: "IndProxy_History");

            migrationBuilder.DropTable(
                name: "ITGAction");

            migrationBuilder.DropTable(
                name: "ITGAction_History");

            migrationBuilder.DropTable(
                name: "REFAction_History");

            migrationBuilder.DropTable(
                name: "REFEventType_History");

            migrationBuilder.DropTable(
                name: "REFEvidenceType_History");

            migrationBuilder.DropTable(
                name: "REFFavorite");

            migrationBuilder.DropTable(
                name: "REFFavorite_History");

            migrationBuilder.DropTable(
                name: "REFFavorite_History_Old");

            migrationBuilder.DropTable(
                name: "REFFavorite_Old");

            migrationBuilder.DropTable(
                name: "REFFeature_History");

            migrationBuilder.DropTable(
                name: "REFLicense_History");

            migrationBuilder.DropTable(
                name: "REFLicenseToFeature");

            migrationBuilder.DropTable(
                name: "REFLicenseToFeature_History");

            migrationBuilder.DropTable(
                name: "REFLinkType_History");

            migrationBuilder.DropTable(
                name: "REFSetting");

            migrationBuilder.DropTable(
                name: "REFSetting_History");

            migrationBuilder.DropTable(
                name: "REFSignalType_History");

            migrationBuilder.DropTable(
                name: "REFSort");

            migrationBuilder.DropTable(
                name: "REFSort_History");

            migrationBuilder.DropTable(
                name: "REFStatus_History");

            migrationBuilder.DropTable(
                name: "REFSuggestion_History");

            migrationBuilder.DropTable(
                name: "REFSupportCategory_History");

            migrationBuilder.DropTable(
                name: "REFTemplate_History");

            migrationBuilder.DropTable(
                name: "REFTheme_History");

            migrationBuilder.DropTable(
                name: "REFThemeImage");

            migrationBuilder.DropTable(
                name: "REFThemeImage_History");

            migrationBuilder.DropTable(
                name: "REFType_History");

            migrationBuilder.DropTable(
                name: "REFTypeToLinkType");

            migrationBuilder.DropTable(
                name: "REFTypeToLinkType_History");

            migrationBuilder.DropTable(
                name: "REFTypeToStatus");

            migrationBuilder.DropTable(
                name: "REFTypeToStatus_History");

            migrationBuilder.DropTable(
                name: "REFWho_History");

            migrationBuilder.DropTable(
                name: "RULActToAcc");

            migrationBuilder.DropTable(
                name: "RULActToAcc_History");

            migrationBuilder.DropTable(
                name: "RULActToExt");

            migrationBuilder.DropTable(
                name: "RULActToExtHistory_History");

            migrationBuilder.DropTable(
                name: "RULActToInd");

            migrationBuilder.DropTable(
                name: "RULActToInd_History");

            migrationBuilder.DropTable(
                name: "RULActToWho");

            migrationBuilder.DropTable(
                name: "RULActToWho_History");

            migrationBuilder.DropTable(
                name: "RULEvtToInd");

            migrationBuilder.DropTable(
                name: "RULEvtToInd_History");

            migrationBuilder.DropTable(
                name: "RULEvtToWho");

            migrationBuilder.DropTable(
                name: "RULEvtToWho_History");

            migrationBuilder.DropTable(
                name: "SECAchByAchHierarchy");

            migrationBuilder.DropTable(
                name: "SECAchByAchHierarchy_History");

            migrationBuilder.DropTable(
                name: "SECAchByIndHierarchy");

            migrationBuilder.DropTable(
                name: "SECAchByIndHierarchy_History");

            migrationBuilder.DropTable(
                name: "SECAchByType");

            migrationBuilder.DropTable(
                name: "SECAchByType_History");

            migrationBuilder.DropTable(
                name: "SECPermissionLevelToPermission");

            migrationBuilder.DropTable(
                name: "SECRole_History");

            migrationBuilder.DropTable(
                name: "SECRoleToItemTypeToPermissionLevel");

            migrationBuilder.DropTable(
                name: "SignalEvidence");

            migrationBuilder.DropTable(
                name: "SignalEvidence_History");

            migrationBuilder.DropTable(
                name: "SYSAlert");

            migrationBuilder.DropTable(
                name: "SYSAlert_History");

            migrationBuilder.DropTable(
                name: "SYSCompletedAction");

            migrationBuilder.DropTable(
                name: "SYSDevice_History");

            migrationBuilder.DropTable(
                name: "SYSEventOld");

            migrationBuilder.DropTable(
                name: "SYSEventOld_History");

            migrationBuilder.DropTable(
                name: "SYSEventToRule");

            migrationBuilder.DropTable(
                name: "SYSEventToRule_History");

            migrationBuilder.DropTable(
                name: "SYSHelp");

            migrationBuilder.DropTable(
                name: "SYSHelp_History");

            migrationBuilder.DropTable(
                name: "SYSHelpResource");

            migrationBuilder.DropTable(
                name: "SYSHelpResource_History");

            migrationBuilder.DropTable(
                name: "SYSHighlight");

            migrationBuilder.DropTable(
                name: "SYSHighlight_History");

            migrationBuilder.DropTable(
                name: "SYSJob_History");

            migrationBuilder.DropTable(
                name: "SYSNew");

            migrationBuilder.DropTable(
                name: "SYSNew_History");

            migrationBuilder.DropTable(
                name: "SYSNotification");

            migrationBuilder.DropTable(
                name: "SYSNotification_History");

            migrationBuilder.DropTable(
                name: "SYSPasswordReset");

            migrationBuilder.DropTable(
                name: "SYSPasswordReset_History");

            migrationBuilder.DropTable(
                name: "SYSReviewField_History");

            migrationBuilder.DropTable(
                name: "SYSReviewValue");

            migrationBuilder.DropTable(
                name: "SYSReviewValue_History");

            migrationBuilder.DropTable(
                name: "SYSRule_History");

            migrationBuilder.DropTable(
                name: "SYSRulToAct");

            migrationBuilder.DropTable(
                name: "SYSRulToAct_History");

            migrationBuilder.DropTable(
                name: "AccountAuthenticator");

            migrationBuilder.DropTable(
                name: "AccountDefaultSetting");

            migrationBuilder.DropTable(
                name: "AchTarget");

            migrationBuilder.DropTable(
                name: "SYSNotify");

            migrationBuilder.DropTable(
                name: "AchDeliverable");

            migrationBuilder.DropTable(
                name: "AchIndicator");

            migrationBuilder.DropTable(
                name: "CORObject");

            migrationBuilder.DropTable(
                name: "REFSuggestion");

            migrationBuilder.DropTable(
                name: "CORDepartment");

            migrationBuilder.DropTable(
                name: "COROrg");

            migrationBuilder.DropTable(
                name: "CORAttachment");

            migrationBuilder.DropTable(
                name: "CORNote");

            migrationBuilder.DropTable(
                name: "REFSupportCategory");

            migrationBuilder.DropTable(
                name: "EXTExtract");

            migrationBuilder.DropTable(
                name: "EXTFieldName");

            migrationBuilder.DropTable(
                name: "REFFeature");

            migrationBuilder.DropTable(
                name: "REFLicense");

            migrationBuilder.DropTable(
                name: "REFTheme");

            migrationBuilder.DropTable(
                name: "REFLinkType");

            migrationBuilder.DropTable(
                name: "REFWho");

            migrationBuilder.DropTable(
                name: "SECPermission");

            migrationBuilder.DropTable(
                name: "SECPermissionLevel");

            migrationBuilder.DropTable(
                name: "CORSignal");

            migrationBuilder.DropTable(
                name: "REFEvidenceType");

            migrationBuilder.DropTable(
                name: "SYSDevice");

            migrationBuilder.DropTable(
                name: "REFTemplate");

            migrationBuilder.DropTable(
                name: "SYSEvent");

            migrationBuilder.DropTable(
                name: "CORAccount");

            migrationBuilder.DropTable(
                name: "SYSReviewField");

            migrationBuilder.DropTable(
                name: "REFAction");

            migrationBuilder.DropTable(
                name: "SYSRule");

            migrationBuilder.DropTable(
                name: "CORAch");

            migrationBuilder.DropTable(
                name: "REFSignalType");

            migrationBuilder.DropTable(
                name: "CORInd");

            migrationBuilder.DropTable(
                name: "SECRole");

            migrationBuilder.DropTable(
                name: "REFEventType");

            migrationBuilder.DropTable(
                name: "SYSJob");

            migrationBuilder.DropTable(
                name: "AchImage");

            migrationBuilder.DropTable(
                name: "CORWorkspace");

            migrationBuilder.DropTable(
                name: "REFStatus");

            migrationBuilder.DropTable(
                name: "REFType");

            migrationBuilder.DropTable(
                name: "SECSubject");
        }
    }
}

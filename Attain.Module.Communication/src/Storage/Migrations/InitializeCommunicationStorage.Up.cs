/*
 * Creates the Communication module's schema: settings at site, organization and account level,
 * ranges per account setting, schedules, timeframes and links of events to schedules, each with a
 * matching _History table, fourteen tables in all. Every main table gets an identity Id key, the
 * shared columns CreatedAt, CreatedBy, ModifiedAt, ModifiedBy, ProxyId and Version, and a
 * RowVersion timestamp. Every history table instead gets an identity HistoryId key, keeps the
 * source row's Id as a plain column, and adds ChangeType and Hidden. The twelve tables without
 * foreign keys come first, then the two dependent tables after their principals, then the indexes.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Communication.Storage.Migrations
{
    /// <summary>
    /// Creates the tables of the Communication module (<see cref="CommunicationMigrationsDbContext"/>);
    /// the Down that drops them is in InitializeCommunicationStorage.cs.
    /// </summary>
    public partial class InitializeCommunicationStorage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Schedules, with Title and Cron as NOT NULL nvarchar(max). Id is an identity seeded
            // at 1 and rising by 1, so the database assigns it on insert and an insert must not
            // supply it. RowVersion is a SQL Server timestamp column, which the server rewrites on
            // every insert and update and which the application cannot write.
            migrationBuilder.CreateTable(
                name: "COMSchedule",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Cron = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is the identity Id; COMScheduleToEvent.ScheduleId references
                    // it, so this table must exist before that one is created.
                    table.PrimaryKey("PK_COMSchedule", x => x.Id);
                });

            // History of schedules. Id here is neither an identity nor a key: it repeats the
            // schedule's Id, so one schedule may have many rows here. Title and Cron mirror the
            // schedule columns and are NOT NULL as well, while ChangeType and Hidden appear only
            // in history tables.
            migrationBuilder.CreateTable(
                name: "COMSchedule_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Cron = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // HistoryId, the identity column, is the key, since Id repeats across rows of
                    // the same schedule. No foreign key ties Id back to COMSchedule, so history
                    // rows do not block deleting a schedule.
                    table.PrimaryKey("PK_COMSchedule_History", x => x.HistoryId);
                });

            // History of schedule-to-event links, created before the link table itself, which
            // works because no history table has a foreign key. Its Id column sits last, after
            // RowVersion, where the other history tables put Id right after HistoryId; EF matches
            // columns by name, so the order does not change how rows are read.
            migrationBuilder.CreateTable(
                name: "COMScheduleToEvent_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ScheduleId = table.Column<int>(type: "int", nullable: false),
                    EventId = table.Column<int>(type: "int", nullable: false),
                    Handled = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false),
                    Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by HistoryId like every history table here; ScheduleId and EventId
                    // carry no constraint, so the unique pair rule of the link table does not hold
                    // for its history and the same pair may appear many times.
                    table.PrimaryKey("PK_COMScheduleToEvent_History", x => x.HistoryId);
                });

            // Account-level settings. No unique index covers RuleId, AccountId and ActionId, so
            // the database accepts several settings for the same account, rule and action.
            // TimeframeId and ScheduleId are nullable ints with no foreign key to COMTimeframe or
            // COMSchedule, and a null means the setting names none; Type holds the
            // CommunicationType enum as its int value.
            migrationBuilder.CreateTable(
                name: "COMSettingAccount",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Mute = table.Column<bool>(type: "bit", nullable: false),
                    TimeframeId = table.Column<int>(type: "int", nullable: true),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Id is the principal key that COMSettingAccountToRange.AccountSettingId
                    // references, so this table is created before that one.
                    table.PrimaryKey("PK_COMSettingAccount", x => x.Id);
                });

            // History of account settings with the same setting columns as COMSettingAccount, Id
            // repeating the setting's Id; ranges are not stored here but in
            // COMSettingAccountToRange_History.
            migrationBuilder.CreateTable(
                name: "COMSettingAccount_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    Mute = table.Column<bool>(type: "bit", nullable: false),
                    TimeframeId = table.Column<int>(type: "int", nullable: true),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by HistoryId, so many history rows can share one setting Id.
                    table.PrimaryKey("PK_COMSettingAccount_History", x => x.HistoryId);
                });

            // History of range entries. AccountSettingId repeats the owning setting's Id without a
            // foreign key, and FavoriteId, PointId and Level stay nullable as in the live table,
            // so a row may carry any mix of them, including none.
            migrationBuilder.CreateTable(
                name: "COMSettingAccountToRange_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    FavoriteId = table.Column<int>(type: "int", nullable: true),
                    PointId = table.Column<int>(type: "int", nullable: true),
                    Level = table.Column<int>(type: "int", nullable: true),
                    AccountSettingId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by HistoryId, the only constraint on this table.
                    table.PrimaryKey("PK_COMSettingAccountToRange_History", x => x.HistoryId);
                });

            // Organization-level settings: next to the account table's columns it names the owner
            // by OrgId instead of AccountId and adds Customizable, a NOT NULL bit. As there,
            // TimeframeId and ScheduleId are nullable and point at no table by foreign key, and
            // Type stores the CommunicationType as an int.
            migrationBuilder.CreateTable(
                name: "COMSettingOrganization",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    OrgId = table.Column<int>(type: "int", nullable: false),
                    Mute = table.Column<bool>(type: "bit", nullable: false),
                    TimeframeId = table.Column<int>(type: "int", nullable: true),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    Customizable = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Identity Id key; no foreign key in this migration references this table.
                    table.PrimaryKey("PK_COMSettingOrganization", x => x.Id);
                });

            // History of organization settings, mirroring every setting column including OrgId and
            // Customizable, plus the repeated Id, ChangeType and Hidden.
            migrationBuilder.CreateTable(
                name: "COMSettingOrganization_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    OrgId = table.Column<int>(type: "int", nullable: false),
                    Mute = table.Column<bool>(type: "bit", nullable: false),
                    TimeframeId = table.Column<int>(type: "int", nullable: true),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    Customizable = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by HistoryId, as for every history table.
                    table.PrimaryKey("PK_COMSettingOrganization_History", x => x.HistoryId);
                });

            // Site-wide settings: the organization table's columns without OrgId, so no column
            // names an owner and RuleId and ActionId select the rule and action a row covers.
            // Customizable is NOT NULL here too, and TimeframeId and ScheduleId are nullable
            // without foreign keys.
            migrationBuilder.CreateTable(
                name: "COMSettingSite",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    Mute = table.Column<bool>(type: "bit", nullable: false),
                    TimeframeId = table.Column<int>(type: "int", nullable: true),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    Customizable = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Identity Id key; no foreign key in this migration references this table.
                    table.PrimaryKey("PK_COMSettingSite", x => x.Id);
                });

            // History of site settings with the site table's columns plus the repeated Id,
            // ChangeType and Hidden.
            migrationBuilder.CreateTable(
                name: "COMSettingSite_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    Mute = table.Column<bool>(type: "bit", nullable: false),
                    TimeframeId = table.Column<int>(type: "int", nullable: true),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    ActionId = table.Column<int>(type: "int", nullable: false),
                    Customizable = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by HistoryId, so one site setting can have many history rows.
                    table.PrimaryKey("PK_COMSettingSite_History", x => x.HistoryId);
                });

            // Timeframes, with NOT NULL Title and Cron matching the IsRequired calls in
            // COMTimeframeMapping. Cron is free nvarchar(max) text; the database does not check
            // its syntax.
            migrationBuilder.CreateTable(
                name: "COMTimeframe",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Cron = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Identity Id key. The three setting tables hold TimeframeId values, but no
                    // foreign key links them to this column.
                    table.PrimaryKey("PK_COMTimeframe", x => x.Id);
                });

            // History of timeframes under the table name given to COMTimeframeHistoryMapping;
            // Title and Cron are NOT NULL here too.
            migrationBuilder.CreateTable(
                name: "COMTimeframe_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Cron = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    ChangeType = table.Column<int>(type: "int", nullable: false),
                    Hidden = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by HistoryId, as for every history table.
                    table.PrimaryKey("PK_COMTimeframe_History", x => x.HistoryId);
                });

            // Links of events to schedules with a Handled flag, created after COMSchedule because
            // of its foreign key. Handled is a NOT NULL bit, so a new link stores the entity's
            // bool default, false, unless it is set.
            migrationBuilder.CreateTable(
                name: "COMScheduleToEvent",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ScheduleId = table.Column<int>(type: "int", nullable: false),
                    EventId = table.Column<int>(type: "int", nullable: false),
                    Handled = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is the identity Id, not the pair; the pair is made unique by
                    // IX_SchToEvtLink below.
                    table.PrimaryKey("PK_COMScheduleToEvent", x => x.Id);
                    // ScheduleId must name an existing COMSchedule row. With no onDelete given the
                    // action is NoAction, so deleting a schedule that still has links fails until
                    // those links are removed. EventId has no foreign key here and is stored as a
                    // plain int.
                    table.ForeignKey(
                        name: "FK_COMScheduleToEvent_COMSchedule_ScheduleId",
                        column: x => x.ScheduleId,
                        principalTable: "COMSchedule",
                        principalColumn: "Id");
                });

            // Ranges of account settings, created after COMSettingAccount because of its foreign
            // key. FavoriteId, PointId and Level are nullable and unconstrained, so the database
            // accepts a row with any of them null, or all of them.
            migrationBuilder.CreateTable(
                name: "COMSettingAccountToRange",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    FavoriteId = table.Column<int>(type: "int", nullable: true),
                    PointId = table.Column<int>(type: "int", nullable: true),
                    Level = table.Column<int>(type: "int", nullable: true),
                    AccountSettingId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<int>(type: "int", nullable: false),
                    ProxyId = table.Column<int>(type: "int", nullable: true),
                    Version = table.Column<int>(type: "int", nullable: false),
                    RowVersion = table.Column<byte[]>(type: "timestamp", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Identity Id key; many rows may share one AccountSettingId, giving one
                    // setting several ranges.
                    table.PrimaryKey("PK_COMSettingAccountToRange", x => x.Id);
                    // AccountSettingId must name an existing COMSettingAccount row; the delete
                    // action is NoAction, so a setting that still has ranges cannot be deleted
                    // before its ranges are.
                    table.ForeignKey(
                        name: "FK_COMSettingAccountToRange_COMSettingAccount_AccountSettingId",
                        column: x => x.AccountSettingId,
                        principalTable: "COMSettingAccount",
                        principalColumn: "Id");
                });

            // Unique index on the pair ScheduleId, EventId: an event is linked to a given schedule
            // at most once, and a second insert of the same pair fails with a duplicate key error.
            // The same event may still be linked to other schedules, and the leading ScheduleId
            // column also serves lookups of one schedule's links.
            migrationBuilder.CreateIndex(
                name: "IX_SchToEvtLink",
                table: "COMScheduleToEvent",
                columns: new[] { "ScheduleId", "EventId" },
                unique: true);

            // Non-unique index on the foreign key column, serving lookups of one setting's ranges;
            // unique is not set, so several ranges per setting stay allowed.
            migrationBuilder.CreateIndex(
                name: "IX_COMSettingAccountToRange_AccountSettingId",
                table: "COMSettingAccountToRange",
                column: "AccountSettingId");
        }
    }
}

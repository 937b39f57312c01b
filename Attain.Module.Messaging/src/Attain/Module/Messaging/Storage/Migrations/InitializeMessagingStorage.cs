/*
 * Up builds the Messaging schema in three passes: five history tables with no foreign keys, then
 * the live tables with their keys and constraints, then the indexes. The live tables come in an
 * order where each referenced table already exists: MSGTeamsChat before every table that points at
 * it, and MSGTeamsChatParticipant before MSGTeamsChatMessage. CORAch, CORNote and CORAccount are
 * referenced but not created by Up, so they must already exist when it runs. Down drops each table
 * before any table it references and leaves those core tables in place.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Attain.Module.Messaging.Storage.Migrations
{
    /// <summary>
    /// Creates the tables of the Messaging module (<see cref="MessagingDbContext"/>): the Teams chats, their
    /// messages, participants and subscriptions, the links of notes to chats, and their history. The core
    /// tables of the same model come with the migrations of AttainDbContext.
    /// </summary>
    public partial class InitializeMessagingStorage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every history table is keyed by its own HistoryId identity, while Id is a plain
            // column holding the id of the live row, so one live row can have many history rows.
            // Besides the live columns it adds ChangeType and Hidden, which the live tables do not
            // have.
            migrationBuilder.CreateTable(
                name: "CORNoteToTeamsChat_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    TeamsChatId = table.Column<int>(type: "int", nullable: false),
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
                    // History tables get no foreign keys, so nothing in the schema stops a note,
                    // chat or link from being deleted while history rows still carry its ids, and
                    // those rows stay behind.
                    table.PrimaryKey("PK_CORNoteToTeamsChat_History", x => x.HistoryId);
                });

            // AchId, ChatId and Title are nullable here though required in MSGTeamsChat, so a
            // history row with a missing value is still accepted; Title keeps the same
            // 500-character limit, so a longer value is rejected by either table.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChat_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    AchId = table.Column<int>(type: "int", nullable: true),
                    ChatId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    Title = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    // None of the history tables gets an index beyond this key, so finding all
                    // history rows of one record by Id scans the whole table.
                    table.PrimaryKey("PK_MSGTeamsChat_History", x => x.HistoryId);
                });

            // TeamsChatId is nullable here while MSGTeamsChatMessage requires it; Content and Data
            // are unbounded nvarchar(max), and Preview keeps the 1000-character cap of the live
            // table.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChatMessage_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    TeamsChatId = table.Column<int>(type: "int", nullable: true),
                    ParticipantId = table.Column<int>(type: "int", nullable: true),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Preview = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Pinned = table.Column<bool>(type: "bit", nullable: false),
                    TeamsMessageId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    Deleted = table.Column<bool>(type: "bit", nullable: false),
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
                    // RowVersion is a SQL Server rowversion: the server writes a new value on
                    // every insert and update, so the column never needs a value from the caller.
                    table.PrimaryKey("PK_MSGTeamsChatMessage_History", x => x.HistoryId);
                });

            // Unlike the message and subscription history tables, this one makes TeamsChatId
            // required, matching the live participant table.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChatParticipant_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    TeamsChatId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    External = table.Column<bool>(type: "bit", nullable: false),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TenantId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    DisplayName = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    Deleted = table.Column<bool>(type: "bit", nullable: false),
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
                    table.PrimaryKey("PK_MSGTeamsChatParticipant_History", x => x.HistoryId);
                });

            // ExpireDate and Expired are required, so every subscription history row records both
            // the expiry time and the expired flag.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChatSubscription_History",
                columns: table => new
                {
                    HistoryId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Id = table.Column<int>(type: "int", nullable: false),
                    TeamsChatId = table.Column<int>(type: "int", nullable: true),
                    SubscriptionId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    ClientState = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExpireDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Expired = table.Column<bool>(type: "bit", nullable: false),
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
                    table.PrimaryKey("PK_MSGTeamsChatSubscription_History", x => x.HistoryId);
                });

            // Live tables drop ChangeType and Hidden but keep the audit columns and RowVersion;
            // AchId, ChatId and Title are required here, with ChatId capped at 450 characters and
            // indexed as unique below.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChat",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AchId = table.Column<int>(type: "int", nullable: false),
                    ChatId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: false),
                    Title = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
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
                    table.PrimaryKey("PK_MSGTeamsChat", x => x.Id);
                    // No onDelete is given, so the key uses no action: SQL Server rejects deleting
                    // an achievement while any chat row still points at it.
                    table.ForeignKey(
                        name: "FK_MSGTeamsChat_CORAch_AchId",
                        column: x => x.AchId,
                        principalTable: "CORAch",
                        principalColumn: "Id");
                });

            // Link table between notes and chats with its own identity Id; the unique index below
            // stops the same note and chat pair from being stored twice.
            migrationBuilder.CreateTable(
                name: "CORNoteToTeamsChat",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NoteId = table.Column<int>(type: "int", nullable: false),
                    TeamsChatId = table.Column<int>(type: "int", nullable: false),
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
                    table.PrimaryKey("PK_CORNoteToTeamsChat", x => x.Id);
                    // Deleting a note removes its link rows with it, so no link is left pointing
                    // at a missing note.
                    table.ForeignKey(
                        name: "FK_CORNoteToTeamsChat_CORNote_NoteId",
                        column: x => x.NoteId,
                        principalTable: "CORNote",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a chat also removes its link rows; this is the only cascade onto
                    // MSGTeamsChat, while the subscription, participant and message keys block the
                    // delete instead.
                    table.ForeignKey(
                        name: "FK_CORNoteToTeamsChat_MSGTeamsChat_TeamsChatId",
                        column: x => x.TeamsChatId,
                        principalTable: "MSGTeamsChat",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SubscriptionId is required and unique, while ClientState and Data are optional;
            // ExpireDate and Expired are both required.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChatSubscription",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TeamsChatId = table.Column<int>(type: "int", nullable: false),
                    SubscriptionId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: false),
                    ClientState = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExpireDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Expired = table.Column<bool>(type: "bit", nullable: false),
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
                    table.PrimaryKey("PK_MSGTeamsChatSubscription", x => x.Id);
                    // With no action on delete, a chat that still has subscription rows cannot be
                    // deleted, so those rows must be removed first.
                    table.ForeignKey(
                        name: "FK_MSGTeamsChatSubscription_MSGTeamsChat_TeamsChatId",
                        column: x => x.TeamsChatId,
                        principalTable: "MSGTeamsChat",
                        principalColumn: "Id");
                });

            // A participant may have no account: AccountId is nullable, and UserId, TenantId and
            // DisplayName are optional strings, with UserId and TenantId capped at 450 characters.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChatParticipant",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TeamsChatId = table.Column<int>(type: "int", nullable: false),
                    AccountId = table.Column<int>(type: "int", nullable: true),
                    External = table.Column<bool>(type: "bit", nullable: false),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TenantId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    UserId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    DisplayName = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    Deleted = table.Column<bool>(type: "bit", nullable: false),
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
                    table.PrimaryKey("PK_MSGTeamsChatParticipant", x => x.Id);
                    // A null AccountId is not checked against CORAccount, so participants without
                    // an account are accepted; a non-null value must match an existing account,
                    // and that account cannot then be deleted while referenced.
                    table.ForeignKey(
                        name: "FK_MSGTeamsChatParticipant_CORAccount_AccountId",
                        column: x => x.AccountId,
                        principalTable: "CORAccount",
                        principalColumn: "Id");
                    // Like the subscription key, this one blocks deleting a chat that still has
                    // participant rows.
                    table.ForeignKey(
                        name: "FK_MSGTeamsChatParticipant_MSGTeamsChat_TeamsChatId",
                        column: x => x.TeamsChatId,
                        principalTable: "MSGTeamsChat",
                        principalColumn: "Id");
                });

            // Each message belongs to one chat and optionally to one participant; TeamsMessageId
            // is nullable, and the filtered index below makes it unique within a chat only when it
            // is set.
            migrationBuilder.CreateTable(
                name: "MSGTeamsChatMessage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TeamsChatId = table.Column<int>(type: "int", nullable: false),
                    ParticipantId = table.Column<int>(type: "int", nullable: true),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Preview = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Pinned = table.Column<bool>(type: "bit", nullable: false),
                    TeamsMessageId = table.Column<string>(type: "nvarchar(450)", maxLength: 450, nullable: true),
                    Deleted = table.Column<bool>(type: "bit", nullable: false),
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
                    table.PrimaryKey("PK_MSGTeamsChatMessage", x => x.Id);
                    // No action on delete: a participant cannot be deleted while any message names
                    // it as ParticipantId, which is also why Down drops MSGTeamsChatMessage before
                    // MSGTeamsChatParticipant.
                    table.ForeignKey(
                        name: "FK_MSGTeamsChatMessage_MSGTeamsChatParticipant_ParticipantId",
                        column: x => x.ParticipantId,
                        principalTable: "MSGTeamsChatParticipant",
                        principalColumn: "Id");
                    // A chat with messages cannot be deleted until its message rows are gone.
                    table.ForeignKey(
                        name: "FK_MSGTeamsChatMessage_MSGTeamsChat_TeamsChatId",
                        column: x => x.TeamsChatId,
                        principalTable: "MSGTeamsChat",
                        principalColumn: "Id");
                });

            // IX_NoteToTeamsChatLink starts with NoteId, so it cannot serve lookups by TeamsChatId
            // alone; this index covers those, such as finding the notes linked to one chat.
            migrationBuilder.CreateIndex(
                name: "IX_CORNoteToTeamsChat_TeamsChatId",
                table: "CORNoteToTeamsChat",
                column: "TeamsChatId");

            // Unique on the pair: linking note 7 to chat 3 a second time fails, while note 7 may
            // still link to chat 4; the leading NoteId also serves lookups by note.
            migrationBuilder.CreateIndex(
                name: "IX_NoteToTeamsChatLink",
                table: "CORNoteToTeamsChat",
                columns: new[] { "NoteId", "TeamsChatId" },
                unique: true);

            // Serves lookups of the chats of one achievement by AchId.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChat_AchId",
                table: "MSGTeamsChat",
                column: "AchId");

            // ChatId is unique across all chats, so a second row with an existing external chat id
            // fails on insert, whichever achievement it belongs to.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChat_ChatId",
                table: "MSGTeamsChat",
                column: "ChatId",
                unique: true);

            // Lets messages be filtered or sorted by creation time without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatMessage_CreatedAt",
                table: "MSGTeamsChatMessage",
                column: "CreatedAt");

            // Serves lookups of the messages of one participant by ParticipantId.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatMessage_ParticipantId",
                table: "MSGTeamsChatMessage",
                column: "ParticipantId");

            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatMessage_TeamsChatId",
                table: "MSGTeamsChatMessage",
                column: "TeamsChatId");

            // The filter applies uniqueness only where TeamsMessageId is set: message m1 can
            // appear once in chat 5 and once in chat 6, a second m1 in chat 5 fails, and any
            // number of rows in one chat may have a null TeamsMessageId.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatMessage_TeamsChatId_TeamsMessageId",
                table: "MSGTeamsChatMessage",
                columns: new[] { "TeamsChatId", "TeamsMessageId" },
                unique: true,
                filter: "[TeamsMessageId] IS NOT NULL");

            // Serves lookups of the participant rows of one account.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatParticipant_AccountId",
                table: "MSGTeamsChatParticipant",
                column: "AccountId");

            // Same filtered pattern as for messages: a UserId can be a participant of a chat only
            // once, the same UserId may join other chats, and rows with a null UserId are not
            // limited.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatParticipant_TeamsChatId_UserId",
                table: "MSGTeamsChatParticipant",
                columns: new[] { "TeamsChatId", "UserId" },
                unique: true,
                filter: "[UserId] IS NOT NULL");

            // The key leads with ExpireDate, so it helps queries by expiry time, optionally
            // narrowed by Expired; a filter on Expired alone cannot seek on it.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatSubscription_ExpireDate_Expired",
                table: "MSGTeamsChatSubscription",
                columns: new[] { "ExpireDate", "Expired" });

            // SubscriptionId is unique across every chat, so a second row with the same id fails
            // on insert.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatSubscription_SubscriptionId",
                table: "MSGTeamsChatSubscription",
                column: "SubscriptionId",
                unique: true);

            // Serves lookups of the subscriptions of one chat.
            migrationBuilder.CreateIndex(
                name: "IX_MSGTeamsChatSubscription_TeamsChatId",
                table: "MSGTeamsChatSubscription",
                column: "TeamsChatId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each table is dropped before any table it references: the link, subscription,
            // participant and message tables go before MSGTeamsChat, and messages before
            // participants; history tables have no keys, so their place in the order does not
            // matter.
            migrationBuilder.DropTable(
                name: "CORNoteToTeamsChat");

            migrationBuilder.DropTable(
                name: "CORNoteToTeamsChat_History");

            migrationBuilder.DropTable(
                name: "MSGTeamsChat_History");

            // Messages go before MSGTeamsChatParticipant, whose rows they reference through
            // ParticipantId.
            migrationBuilder.DropTable(
                name: "MSGTeamsChatMessage");

            migrationBuilder.DropTable(
                name: "MSGTeamsChatMessage_History");

            migrationBuilder.DropTable(
                name: "MSGTeamsChatParticipant_History");

            migrationBuilder.DropTable(
                name: "MSGTeamsChatSubscription");

            migrationBuilder.DropTable(
                name: "MSGTeamsChatSubscription_History");

            // Dropped only after MSGTeamsChatMessage, the one table referencing it.
            migrationBuilder.DropTable(
                name: "MSGTeamsChatParticipant");

            // MSGTeamsChat comes last because every other live table here referenced it; CORAch,
            // CORNote and CORAccount are not dropped.
            migrationBuilder.DropTable(
                name: "MSGTeamsChat");
        }
    }
}

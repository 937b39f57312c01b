#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Attain.Module.AI.Storage.Migrations
{
    /// <inheritdoc />
    public partial class InitializeAiStorage : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AchQuality");

            migrationBuilder.DropTable(
                name: "AchQuality_History");

            migrationBuilder.DropTable(
                name: "GAIChatAccessLog");

            migrationBuilder.DropTable(
                name: "GAIChatAction");

            migrationBuilder.DropTable(
                name: "GAIChatAction_History");

            migrationBuilder.DropTable(
                name: "GAIChatAttachment_History");

            migrationBuilder.DropTable(
                name: "GAIChatAttachmentImage");

            migrationBuilder.DropTable(
                name: "GAIChatAttachmentImage_History");

            migrationBuilder.DropTable(
                name: "GAIChatDeployment");

            migrationBuilder.DropTable(
                name: "GAIChatMessage_History");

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

            migrationBuilder.DropTable(
                name: "GAIChatToInd");

            migrationBuilder.DropTable(
                name: "GAIChatToInd_History");

            migrationBuilder.DropTable(
                name: "GAIChatToolCall");

            migrationBuilder.DropTable(
                name: "GAIChatUserSetting");

            migrationBuilder.DropTable(
                name: "GAIChatUserSetting_History");

            migrationBuilder.DropTable(
                name: "GAIChatSystemPrompt");

            migrationBuilder.DropTable(
                name: "GAIChatAttachment");

            migrationBuilder.DropTable(
                name: "GAIChatMessage");

            migrationBuilder.DropTable(
                name: "GAIChatSession");
        }
    }
}

using Attain.Permissions;
using Attain.Storage;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace Attain.Storage.Migrations
{
    /// <inheritdoc />
    public partial class InitializeStorage : Migration
    {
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

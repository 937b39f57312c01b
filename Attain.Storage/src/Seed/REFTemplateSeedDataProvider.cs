/*
 * Supplies the seed rows for REFTemplate, each a header line and a body, as a chain of New entries
 * plus one Update, with InternalRef as the key that names each entry. Most bodies come from
 * embedded HTML resources read through ReadTemplateResource, and two are literal text. Most
 * templates come in pairs, a name and the same name ending in "-Plain", and the plain one usually
 * reads a resource of its own. Braced names such as {SiteName}, {AchTitle} or {AuthCode} stay as
 * literal text here; nothing in this file fills them in.
 */
namespace Attain.Storage.Seed
{
    using Attain.Contract.Misc;
    using Attain.Storage;
    using Attain.Storage.Contract;
    using Attain.Storage.Entities;
    using Microsoft.Extensions.DependencyInjection;
    using System.Collections.Generic;

    /// <summary>
    /// Seeds the REFTemplate entities
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Templates)]
    public class REFTemplateSeedDataProvider : SeedDataProviderBase<REFTemplate>
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        public REFTemplateSeedDataProvider() : base(e => e.InternalRef)
        {
        }

        /// <summary>
        /// Returns a list of REFTemplate entities to seed
        /// </summary>
        /// <returns></returns>
        public override IList<SeedItem<REFTemplate>> GetEntities()
        {
            // The chain starts from an empty list and runs top to bottom, so the Update for
            // "Etl-Individuals" comes after the New entry that introduces that key. Each
            // resource-backed Content ends in ?? "", so a null from ReadTemplateResource gives an
            // empty body rather than a null Content. The body of "Your-Achievement-Summary" is
            // nothing but the single token {Content}, so that whole body is whatever replaces the
            // token.
            return new List<SeedItem<REFTemplate>>().New(new REFTemplate()
            {
                InternalRef = "Your-Achievement-Summary",
                Header = "Your Shared Performance Summary",
                Content  = "{Content}"
            }).New(new REFTemplate()
            {
                InternalRef = "Support-Ticket-Created",
                Header = "Support ticket by {LoggedInUser}",
                Content = ReadTemplateResource("TplSupportTicketCreated") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Ach-Updated",
                Header = "{HeaderPrefix}Update for {AchTitle}",
                Content = ReadTemplateResource("TplAchUpdated") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Note-Created-By-Anyone-Else",
                Header = "Update for {AchTitle}",
                Content = ReadTemplateResource("TplNoteCreated") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Performance-Alert-Simple",
                Header = "Performance Alert for {SiteName}",
                Content = ReadTemplateResource("TplPerformanceAlert") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Error-Alert-Simple",
                Header = "Error Alert for {SiteName}",
                Content = ReadTemplateResource("TplErrorAlert") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Etl-Individuals",
                Header = "User Management Automation Report",
                Content = ReadTemplateResource("TplIndividualsEtl") ?? ""
            }).Update("Etl-Individuals", x => {
                // Keyed "Etl-Individuals", the same InternalRef as the New entry just above, it
                // sets the header to carry the site name: "User Management Automation Report"
                // becomes "User Management Automation Report for {SiteName}".
                x.Header = "User Management Automation Report for {SiteName}";
                // Reads TplIndividualsEtl again, the same resource the New entry uses, so the
                // update sets Content along with Header, and the ?? "" still keeps it non-null.
                x.Content = ReadTemplateResource("TplIndividualsEtl") ?? "";
            }).New(new REFTemplate()
            {
                InternalRef = "Ach-Updated-Plain",
                Header = "{HeaderPrefix}Update for {AchTitle}",
                Content = ReadTemplateResource("TplAchUpdatedPlain") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Note-Created-By-Anyone-Else-Plain",
                Header = "Update for {AchTitle}",
                Content = ReadTemplateResource("TplNoteCreatedPlain") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Password-Reset-Link",
                Header = "SP Attain Password Reset Request",
                Content = ReadTemplateResource("TplPasswordResetLink") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Password-Reset-Done",
                Header = "SP Attain Password Reset Confirmation",
                Content = ReadTemplateResource("TplPasswordResetDone") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "2FA-Authentication-Code",
                Header = "{AuthCode} is your SP Attain authentication code",
                Content = ReadTemplateResource("Tpl2FAAuthCode") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "2FA-Verification-Code",
                Header = "{VerifyCode} is your SP Attain verification code",
                Content = ReadTemplateResource("Tpl2FAVerifyCode") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Your-Achievement-Summary-Plain",
                Header = "Your Shared Performance Summary",
                Content = "Your summary has been generated"
            }).New(new REFTemplate()
            {
                InternalRef = "Note-Updated-By-Anyone-Else",
                Header = "Update for {AchTitle}",
                Content = ReadTemplateResource("TplNoteUpdated") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Note-Updated-By-Anyone-Else-Plain",
                Header = "Update for {AchTitle}",
                Content = ReadTemplateResource("TplNoteUpdatedPlain") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Etl-Individuals-Plain",
                Header = "Users have been provisioned",
                Content = ReadTemplateResource("TplUsersProvisionedPlain") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Support-Ticket-Created-Plain",
                Header = "Support Ticket",
                Content = ReadTemplateResource("TplSupportTicketCreatedPlain") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Password-Reset-Link-Plain",
                Header = "SP Attain Password Reset Request",
                Content = ReadTemplateResource("TplPasswordResetLinkPlain") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Password-Reset-Done-Plain",
                Header = "SP Attain Password Reset Confirmation",
                Content = ReadTemplateResource("TplPasswordResetDonePlain") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Ach-Summary-Report",
                Header = "Weekly Email Report for {SiteName}",
                Content = ReadTemplateResource("TplAchSummaryReport") ?? ""
            }).New(new REFTemplate()
            {
                InternalRef = "Ach-Summary-Report-Plain",
                Header = "Weekly Email Report",
                Content = ReadTemplateResource("TplAchSummaryReportPlain") ?? ""
            });
        }

        /// <summary>
        /// Every template body goes through this one helper, so all of them are read from the
        /// assembly that holds AttainDbContext under one naming pattern. Callers turn a null result
        /// into an empty body.
        /// </summary>
        private string ReadTemplateResource(string resourceName)
        {
            // The name fills the {0} slot of the pattern, so "TplAchUpdated" becomes
            // Seed.Data.TplAchUpdated.html.
            return EmbResourceReader.FromAssemblyOf<AttainDbContext>("Seed.Data.{0}.html", resourceName);
        }
    }
}

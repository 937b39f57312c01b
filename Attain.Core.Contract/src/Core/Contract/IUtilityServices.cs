/*
 * Groups the utility service contracts into one interface, exposing each through a read-only
 * property, so code holding IUtilityServices reaches every utility area from one object. Many
 * names match ICoreServices, such as Accounts, Rules and Networks. Others exist only here, such as
 * Deliverables, DocumentStore, Departments, Templates, Communication and ExtTransforms.
 */
using Attain.Core.Contract.Utility;

namespace Attain.Core.Contract {
  public interface IUtilityServices {
    IAccountsUtilityService Accounts { get; }
    IAchievementsUtilityService Achievements { get; }
    IAttachmentsUtilityService Attachments { get; }
    IDeliverablesUtilityService Deliverables { get; }
    IDocumentStoreUtilityService DocumentStore { get; }
    IFiltersUtilityService Filters { get; }
    IHelpUtilityService Help { get; }
    IIndicatorsUtilityService Indicators { get; }
    ILinksUtilityService Links { get; }
    ISearchUtilityService Search { get; }
    ISignalsUtilityService Signals { get; }
    INotesUtilityService Notes { get; }
    INotificationsUtilityService Notifications { get; }
    IReviewUtilityService Review { get; }
    ISecurityUtilityService Security { get; }
    ISettingsUtilityService Settings { get; }
    /// <summary>
    /// Unlike its neighbours, this property is typed IAuthSettingsService rather than an interface
    /// ending in UtilityService.
    /// </summary>
    IAuthSettingsService AuthSettings { get; }
    IIndividualsUtilityService Individuals { get; }
    IOrganizationsUtilityService Organizations { get; }
    IDepartmentsUtilityService Departments { get; }
    ILicensesUtilityService Licenses { get; }
    ICoreItemsUtilityService CoreItems { get; }
    IStatusesUtilityService Statuses { get; }
    ITemplateUtilityService Templates { get; }
    ICommunicationUtilityService Communication { get; }
    /// <summary>
    /// Two push-notification services exist side by side: PushSharpNotifications here and
    /// FirebaseNotifications below.
    /// </summary>
    IPushSharpUtilityService PushSharpNotifications { get; }
    IFirebaseAdminUtilityService FirebaseNotifications { get; }
    /// <summary>
    /// IExtTransformUtilityService also carries its own Cache through IServiceWithCache.
    /// </summary>
    IExtTransformUtilityService ExtTransforms { get; }
    IEtlUtilityService Etl { get; }
    ISupportUtilityService Support { get; }
    IEventUtilityService Events { get; }
    IRuleUtilityService Rules { get; }
    IThemesUtilityService Themes { get; }
    IHomeUtilityService Home { get; }
    IHighlightsUtilityService Highlights { get; }
    IWorkspacesUtilityService Workspaces { get; }
    IAchSummaryUtilityService AchSummary { get; }
    IUsageUtilityService Usage { get; }
    INetworksUtilityService Networks { get; }
  }
}

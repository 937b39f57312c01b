/*
 * Groups the core service contracts under one interface, with one read-only property per service,
 * each typed from Attain.Core.Contract.Services. Code holding an ICoreServices can reach accounts,
 * achievements, rules, events, search, networks and the other areas through it. IUtilityServices
 * pairs many of these names with utility counterparts.
 */
using Attain.Core.Contract.Services;

namespace Attain.Core.Contract {
  public interface ICoreServices {
    IAccountsService Accounts { get; }
    IAchievementsService Achievements { get; }
    IAttachmentsService Attachments { get; }
    IAuthenticationService Authentication { get; }
    IFiltersService Filters { get; }
    IHelpService Help { get; }
    INotesService Notes { get; }
    INotificationsService Notifications { get; }
    ISettingsService Settings { get; }
    IStatusesService Statuses { get; }
    ICoreItemsService CoreItems { get; }
    IIndividualsService Individuals { get; }
    IOrganizationsService Organizations { get; }
    ILicensesService Licenses { get; }
    ILinksService Links { get; }
    ISecurityService Security { get; }
    IEtlService Etl { get; }
    IRuleService Rules { get; }
    IEventService Events { get; }
    IIndicatorService Indicators { get; }
    IHomeService Home { get; }
    IReviewService Review { get; }
    ISupportService Support { get; }
    IThemesService Themes { get; }
    IHighlightsService Highlights { get; }
    ISearchService Search { get; }
    ISignalsService Signals { get; }
    IWorkspacesService Workspaces { get; }
    IAchSummaryService AchSummary { get; }
    ISynchronizationService Synchronization { get; }
    IUsageService Usage { get; }
    INetworksService Networks { get; }
  }
}

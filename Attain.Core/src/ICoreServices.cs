/*
 * Gathers the core services behind one interface, with a read-only property for each, so callers
 * can reach achievements, filters, links, settings, events and the rest through a single object.
 * The interface exposes only getters and says nothing about how or when each service instance is
 * created.
 */
using Attain.Core.Services;

namespace Attain.Core
{
    public interface ICoreServices
    {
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
    }
}

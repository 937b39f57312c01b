/*
 * Collects every registered core service into a dictionary keyed by its interface type and exposes
 * one typed property per service interface. Each property calls Using, which looks up the
 * interface and casts the stored entry's Value. Services are therefore reached on property access,
 * not in the constructor.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Attain.Core
{
    [Export(typeof(ICoreServices))]
    public class CoreServices
        : ICoreServices
    {
        /// <summary>
        /// Holds one entry per distinct InterfacedType, filled once in the constructor and never
        /// changed afterwards.
        /// </summary>
        private Dictionary<Type, LazyWithMeta<ICoreService>> _coreServices;

        public CoreServices(IEnumerable<LazyWithMeta<ICoreService>> utilityServices)
        {
            _coreServices = new Dictionary<Type, LazyWithMeta<ICoreService>>();
            foreach (var d in utilityServices)
            {
                var type = d.InterfacedType;
                // When two registrations report the same InterfacedType, the first one enumerated
                // wins and later ones are silently skipped.
                if (!_coreServices.ContainsKey(type))
                    _coreServices.Add(type, d);
            }
        }

        private TService Using<TService>()
            where TService : ICoreService
        {
            // A TService with no registered entry makes the indexer throw KeyNotFoundException. An
            // entry whose value does not implement TService fails the cast with
            // InvalidCastException. For example, reading Notes looks up typeof(INotesService).
            return (TService)_coreServices[typeof(TService)].Value;
        }

        /// <summary>
        /// Properties hold no cached reference, so each read repeats the dictionary lookup and
        /// cast.
        /// </summary>
        public IAccountsService Accounts => Using<IAccountsService>();
        public IAchievementsService Achievements => Using<IAchievementsService>();
        public IAttachmentsService Attachments => Using<IAttachmentsService>();
        public IAuthenticationService Authentication => Using<IAuthenticationService>();
        public IFiltersService Filters => Using<IFiltersService>();
        public IHelpService Help => Using<IHelpService>();
        public INotesService Notes => Using<INotesService>();
        public INotificationsService Notifications => Using<INotificationsService>();
        public ISettingsService Settings => Using<ISettingsService>();
        public IStatusesService Statuses => Using<IStatusesService>();

        public ICoreItemsService CoreItems => Using<ICoreItemsService>();
        public IIndividualsService Individuals => Using<IIndividualsService>();
        public IOrganizationsService Organizations => Using<IOrganizationsService>();

        public ILicensesService Licenses => Using<ILicensesService>();
        public ILinksService Links => Using<ILinksService>();

        public ISecurityService Security => Using<ISecurityService>();
        public IEtlService Etl => Using<IEtlService>();
        public IRuleService Rules => Using<IRuleService>();
        public IEventService Events => Using<IEventService>();

        public IIndicatorService Indicators => Using<IIndicatorService>();

        public IHomeService Home => Using<IHomeService>();
        public IReviewService Review => Using<IReviewService>();
        public ISupportService Support => Using<ISupportService>();
        public IThemesService Themes => Using<IThemesService>();
        public IHighlightsService Highlights => Using<IHighlightsService>();

        public ISearchService Search => Using<ISearchService>();
        public ISignalsService Signals => Using<ISignalsService>();
        public IWorkspacesService Workspaces => Using<IWorkspacesService>();
        public INetworksService Networks => Using<INetworksService>();

        public IAchSummaryService AchSummary => Using<IAchSummaryService>();
        public ISynchronizationService Synchronization => Using<ISynchronizationService>();
        public IUsageService Usage => Using<IUsageService>();
    }
}

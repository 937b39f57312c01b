/*
 * Gathers the utility services supplied to the constructor into one lookup keyed by each service's
 * interfaced type, and exposes each one as a typed property. Every property goes through Using,
 * which finds the entry for the requested interface and returns its Value cast to that interface.
 * The table is filled once in the constructor and only read afterwards, so the set of reachable
 * services is fixed at construction.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Attain.Core
{
	[Export(typeof(IUtilityServices))]
	public class UtilityServices : IUtilityServices
	{
		/// <summary>
		/// Keyed by InterfacedType, so it holds at most one entry per interface no matter how many
		/// candidates were passed in.
		/// </summary>
		Dictionary<Type, LazyWithMeta<IUtilityService>> _utilityServices;

		public UtilityServices(IEnumerable<LazyWithMeta<IUtilityService>> utilityServices)
		{
			_utilityServices = new Dictionary<Type, LazyWithMeta<IUtilityService>>();

			foreach (var lazy in utilityServices)
			{
				Type serviceType = lazy.InterfacedType;
				// When two entries report the same InterfacedType, the first one enumerated is
				// kept and later ones are dropped without error, so the order of the incoming
				// sequence decides which implementation wins.
				if (!_utilityServices.ContainsKey(serviceType))
				{
					_utilityServices.Add(serviceType, lazy);
				}
			}
		}

		private TService Using<TService>() where TService : IUtilityService
		{
			// If no entry exists for TService, the dictionary indexer throws KeyNotFoundException;
			// if the Value does not implement TService, the cast throws InvalidCastException.
			// Nothing is cached in this class, so every property read repeats the lookup.
			return (TService)_utilityServices[typeof(TService)].Value;
		}

		/// <summary>
		/// Each property maps to exactly one interface; a property only works if some entry was
		/// registered with that interface as its InterfacedType, otherwise reading it throws.
		/// </summary>
		public IAccountsUtilityService Accounts => Using<IAccountsUtilityService>();
		public IAchievementsUtilityService Achievements => Using<IAchievementsUtilityService>();
		public IAttachmentsUtilityService Attachments => Using<IAttachmentsUtilityService>();
		public IDeliverablesUtilityService Deliverables => Using<IDeliverablesUtilityService>();
		public IDocumentStoreUtilityService DocumentStore => Using<IDocumentStoreUtilityService>();
		public IFiltersUtilityService Filters => Using<IFiltersUtilityService>();
		public IHelpUtilityService Help => Using<IHelpUtilityService>();
		public IIndicatorsUtilityService Indicators => Using<IIndicatorsUtilityService>();
		public ILinksUtilityService Links => Using<ILinksUtilityService>();
		public ISearchUtilityService Search => Using<ISearchUtilityService>();
		public ISignalsUtilityService Signals => Using<ISignalsUtilityService>();
		public INotesUtilityService Notes => Using<INotesUtilityService>();
		public INotificationsUtilityService Notifications => Using<INotificationsUtilityService>();
		public IReviewUtilityService Review => Using<IReviewUtilityService>();
		public ISecurityUtilityService Security => Using<ISecurityUtilityService>();
		public ISettingsUtilityService Settings => Using<ISettingsUtilityService>();
		/// <summary>
		/// IAuthSettingsService must still derive from IUtilityService, or this call would not
		/// satisfy the constraint on Using.
		/// </summary>
		public IAuthSettingsService AuthSettings => Using<IAuthSettingsService>();
		public IStatusesUtilityService Statuses => Using<IStatusesUtilityService>();

		public IIndividualsUtilityService Individuals => Using<IIndividualsUtilityService>();
		public IOrganizationsUtilityService Organizations => Using<IOrganizationsUtilityService>();
		public IDepartmentsUtilityService Departments => Using<IDepartmentsUtilityService>();
		public ILicensesUtilityService Licenses => Using<ILicensesUtilityService>();
		public ICoreItemsUtilityService CoreItems => Using<ICoreItemsUtilityService>();
		public ITemplateUtilityService Templates => Using<ITemplateUtilityService>();

		public ICommunicationUtilityService Communication => Using<ICommunicationUtilityService>();
		public IPushSharpUtilityService PushSharpNotifications => Using<IPushSharpUtilityService>();
		public IFirebaseAdminUtilityService FirebaseNotifications => Using<IFirebaseAdminUtilityService>();

		public IExtTransformUtilityService ExtTransforms => Using<IExtTransformUtilityService>();

		public IEtlUtilityService Etl => Using<IEtlUtilityService>();
		public IRuleUtilityService Rules => Using<IRuleUtilityService>();

		public IEventUtilityService Events => Using<IEventUtilityService>();
		public IHomeUtilityService Home => Using<IHomeUtilityService>();

		public IThemesUtilityService Themes => Using<IThemesUtilityService>();
		public ISupportUtilityService Support => Using<ISupportUtilityService>();

		public IHighlightsUtilityService Highlights => Using<IHighlightsUtilityService>();

		public IWorkspacesUtilityService Workspaces => Using<IWorkspacesUtilityService>();
		public INetworksUtilityService Networks => Using<INetworksUtilityService>();

		public IAchSummaryUtilityService AchSummary => Using<IAchSummaryUtilityService>();

		/// <summary>
		/// A new property here also needs a matching registration; the compiler cannot check that
		/// part.
		/// </summary>
		public IUsageUtilityService Usage => Using<IUsageUtilityService>();
	}

}

/*
 * Works like UtilityServices but takes standard Lazy<T, TMetadata> pairs, reads each key from
 * Metadata.InterfacedType, and exposes only four services.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Attain.Core
{
	public class UtilityServices2
	{
		Dictionary<Type, Lazy<IUtilityService, IServiceExport>> _utilityServices;

		public UtilityServices2(IEnumerable<Lazy<IUtilityService, IServiceExport>> utilityServices)
		{
			_utilityServices = new Dictionary<Type, Lazy<IUtilityService, IServiceExport>>();

			foreach (var lazy in utilityServices)
			{
				// Reading Metadata does not create the service, so building the table leaves every
				// instance uncreated until a property first reads it.
				Type serviceType = lazy.Metadata.InterfacedType;
				if (!_utilityServices.ContainsKey(serviceType))
				{
					_utilityServices.Add(serviceType, lazy);
				}
			}
		}

		private TService Using<TService>() where TService : IUtilityService
		{
			// Lazy<T> creates the instance on the first Value read and returns that same instance
			// afterwards; a missing key throws KeyNotFoundException.
			return (TService)_utilityServices[typeof(TService)].Value;
		}


		public IAchievementsUtilityService Achievements => Using<IAchievementsUtilityService>();
		public IDeliverablesUtilityService Deliverables => Using<IDeliverablesUtilityService>();
		public ISettingsUtilityService Settings => Using<ISettingsUtilityService>();
		public IAuthSettingsService AuthSettings => Using<IAuthSettingsService>();
	}

}

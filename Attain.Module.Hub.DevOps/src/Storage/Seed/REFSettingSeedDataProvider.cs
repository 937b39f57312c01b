/*
 * Seeds a single Bool REFSetting keyed "itgs*devops-enabled" with the string value "0", and Export
 * registers the provider as an ISeedDataProvider.
 */
using System.Linq.Expressions;
using System.Collections.Generic;
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Enums;

namespace Attain.Module.Hub.DevOps.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting> {
	/// <summary>
	/// Passes InternalRef to the base class as the entity's key expression.
	/// </summary>
	public REFSettingSeedDataProvider() : base(e => e.InternalRef) {
	}

	public override IList<SeedItem<REFSetting>> GetEntities() {
		return new List<SeedItem<REFSetting>>().New(
			new REFSetting {
				InternalRef = "itgs*devops-enabled",
				DataType = SettingDataType.Bool,
				Title = "Enable Azure DevOps",
				Value = "0"
			}
		);
	}
}

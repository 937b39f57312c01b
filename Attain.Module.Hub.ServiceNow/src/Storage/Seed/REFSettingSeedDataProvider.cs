/*
 * Seeds a single Bool REFSetting keyed "itgs*servicenow-enabled" with the string value "0",
 * passing InternalRef to the base as its key expression; Export registers it as an
 * ISeedDataProvider.
 */
using System.Collections.Generic;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Hub.ServiceNow.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
{
	public REFSettingSeedDataProvider() : base(e => e.InternalRef) { }

	public override IList<SeedItem<REFSetting>> GetEntities() => new List<SeedItem<REFSetting>>().New(new()
	{
		InternalRef = "itgs*servicenow-enabled",
		DataType = Contract.Enums.SettingDataType.Bool,
		Title = "Enable ServiceNow",
		Value = "0",
	});
}

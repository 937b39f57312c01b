/*
 * Exposes authorized version 7 endpoints that read achievement notes, core items and their
 * history, item types, licenses and statuses, and that set the enabled and default flags of
 * statuses and item types. Each action passes its route and query values to a service on the Core
 * object from the AttainController base, which is built from the injected service factory and
 * dependencies.
 */
using Asp.Versioning;

using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers
{

    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
	public class CoreItemController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {

		[HttpGet("achnotes/{id}")]
		[LogException("get achievement notes")]
		public async Task<IList<NoteItemModel>> AchNotes(int id)
			=> await Core.Achievements.GetAchNotesAsync(id);


		/// <summary>
		/// A state change reached through GET. For example, /status/5/enabled/true passes 5 and
		/// true to SetStatusEnabledAsync, and a segment that isn't a bool fails model binding.
		/// </summary>
		[HttpGet("status/{id}/enabled/{enabled}")]
		[LogException("update status enabled")]
		public async Task SetStatusEnabled(int id, bool enabled)
			=> await Core.Achievements.SetStatusEnabledAsync(id, enabled);


		[HttpGet("status/{id}/default/{default}")]
		[LogException("update status default")]
		public async Task SetStatusDefault(int id, bool @default)
			=> await Core.Achievements.SetStatusDefaultAsync(id, @default);


		[HttpGet("type/{id}/enabled/{enabled}")]
		[LogException("update item type enabled state")]
		public async Task SetItemTypeEnabled(int id, bool enabled)
			=> await Core.Achievements.SetItemTypeEnabledAsync(id, enabled);


		[HttpGet("type/{id}/default/{default}")]
		[LogException("update item type default")]
		public async Task SetItemTypeDefault(int id, bool @default)
			=> await Core.Achievements.SetItemTypeDefaultAsync(id, @default);


		/// <summary>
		/// type is not in the route, so it comes from the query string and goes with id to
		/// GetCoreItemAsync.
		/// </summary>
		[HttpGet("get/{id}")]
		[LogException("get core item")]
		public async Task<CoreItemModel> Get(int id, string type, bool simple = false, bool raw = false)
			=> await Core.CoreItems.GetCoreItemAsync(id, type);

		
		[HttpGet("history/{id}")]
		[LogException("get core item history")]
		public async Task<ICollection<CoreItemHistoryModel>> History(int id, string type)
			=> await Core.CoreItems.GetCoreItemHistoryAsync(id, type);


		/// <summary>
		/// The service's sequence is copied into a List to match the declared result; types and
		/// includeDisabled are optional query values, null and false when absent.
		/// </summary>
		[HttpGet("types")]
		[LogException("get item types")]
		public async Task<List<TypItemModel>> ItemTypes(string? types = null, bool includeDisabled = false)
			=> (await Core.CoreItems.GetItemTypesAsync(types, includeDisabled)).ToList();


		[HttpGet("licenses")]
		[LogException("get licenses")]
		public async Task<ICollection<LicenseItemModel>> Licenses(bool includeDisabled = false)
			=> await Core.Licenses.GetLicensesAsync(includeDisabled);


		[HttpGet("statuses")]
		[LogException("get item statuses")]
		public async Task<ICollection<StaItemModel>> Statuses(string? types = null, int? itemTypeId = null, bool includeDisabled = false, int? currentStatusId = null)
			=> await Core.CoreItems.GetStatusesAsync(types, itemTypeId, includeDisabled, currentStatusId);

	}

}

/*
 * Manages achievement indicators for authorized version 7 clients. Create and update post an
 * IndicatorModel to Core.Achievements. Reading notes, getting one indicator and removing one go
 * through Core.Indicators.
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
	public class IndicatorController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {

		/// <summary>
		/// The achievement id is read from the posted model and passed both on its own and inside
		/// the model.
		/// </summary>
		[HttpPost("create")]
		[LogException("create a new indicator for achievement #{model.AchId}")]
		public async Task<IndicatorItemModel> CreateIndicator(IndicatorModel model)
			=> await Core.Achievements.CreateIndicatorAsync(model.AchId, model);


		[HttpPost("update")]
		[LogException("update indicator #{model.Id} for achievement #{model.AchId}")]
		public async Task<IndicatorItemModel> UpdateIndicator(IndicatorModel model)
			=> await Core.Achievements.UpdateIndicatorAsync(model);


		/// <summary>
		/// Here id binds from the query string, not from a route segment.
		/// </summary>
		[HttpGet("notes")]
		[LogException("get achievement notes")]
		public async Task<IList<NoteItemModel>> Notes(int id)
			=> await Core.Indicators.GetIndicatorNotesAsync(id);


		[HttpGet("get/{id}")]
		[LogException("get indicator #{id}")]
		public async Task<IndicatorModel> GetIndicator(int id)
			=> await Core.Indicators.GetIndicatorAsync(id);


		/// <summary>
		/// Removal answers both POST and DELETE on one path. achId and checksum come from the query
		/// string and go with the route id to RemoveIndicatorAsync.
		/// </summary>
		[HttpPost("delete/{id}")]
		[HttpDelete("delete/{id}")]
		[LogException("remove indicator #{id} from achievement #{achId}")]
		public async Task<IndicatorModel> RemoveIndicator(int id, int achId, string checksum)
			=> await Core.Indicators.RemoveIndicatorAsync(id, achId, checksum);


	}

}

/*
 * Serves authorized version-7 endpoints for single achievements. They cover reading one or a
 * default, its artifacts and activity, creating one (including a matrix item created from a
 * title), updating, the review workflow of agreeing, approving, confirming, applying review values
 * and setting review status, per-owner effort and incentive, and image upload. Most actions
 * forward route, query or body values to the achievements service through the inherited Core
 * member and return its result unchanged. No state is kept between calls.
 */
using Asp.Versioning;

using Attain.Api.Configuration;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;


using ExportFactory = Microsoft.Extensions.DependencyInjection.ExportFactory<Attain.Core.Contract.ICoreServices>;

namespace Attain.Api.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class AchItemController : AttainController
    {
        public AchItemController(ExportFactory coreServices, CoreDependencies coreDependencies) : base(coreServices, coreDependencies) { }

        [HttpGet("default")]
        [LogException("get a default achievement")]
        public async Task<AchModel?> GetDefaultAchievement()
        {
            // The result is nullable, so callers must handle an absent default.
            return await Core.Achievements.GetDefaultAsync();
        }

        [HttpGet("get/{id}")]
        [LogException("get an achievement #{id}")]
        public async Task<AchModel?> GetAchievement(int id)
        {
            // A null result reaches the caller as is when no achievement matches the id.
            return await Core.Achievements.GetAsync(id);
        }

        [HttpGet("artifacts/{achId}")]
        [LogException("get artifact links for achievement #{achId}")]
        public async Task<AchArtifactsResultModel> GetArtifacts(int achId)
        {
            return await Core.Achievements.GetAchArtifactsAsync(achId);
        }

        [HttpPost("create")]
        [LogException("create a new achievement")]
        public async Task<AchModel> CreateAchievement(AchModel model)
        {
            return await Core.Achievements.CreateAsync(model);
        }

        [HttpPost("creatematrixachbytitle")]
        [LogException("create a new achievement by title")]
        public async Task<MatrixItemModel> CreateMatrixAchByTitle(AchModel model)
        {
            return await Core.Achievements.CreateMatrixAchByTitleAsync(model);
        }

        [HttpPost("update")]
        [LogException("update achievement #'{model.Id}")]
        public async Task<AchModel?> UpdateAchievement(AchModel model)
        {
            return await Core.Achievements.UpdateAsync(model);
        }

        [HttpGet("delete/{id}")]
        [LogException("delete achievement #{id}")]
        public async Task DeleteAchievement(int id)
        {
            // Every call throws here, so this route never reaches the service; its message directs
            // callers to a status change instead.
            throw new NotImplementedException("Achievements cannot be deleted. Change status to deleted instead.");
        }

        [HttpGet("activity/{id}")]
        [LogException("get the activity list of achievement #{id}")]
        public async Task<List<CoreItemActivityModel>> Activity(int id)
        {
            return await Core.Achievements.GetActivityAsync(id);
        }

        [HttpGet("agree/{id}")]
        [LogException("accept achievement #{id} changes")]
        public async Task<AchItemModel?> Agree(int id, string? note = null)
        {
            // note is optional and is passed on as null when it is omitted from the query.
            return await Core.Achievements.AgreeToAchChangesAsync(id, note);
        }

        [HttpGet("apply/{id}")]
        [LogException("apply a value for field '{field}' on achievement #{id}")]
        public async Task<AchModel?> ApplyReview(int id, string field)
        {
            // The apply call yields nothing to return, so the achievement is read back afterwards.
            // The two calls must stay in this order for the response to show the applied value.
            await Core.Achievements.ApplyReviewValueAsync(id, field);
            return await Core.Achievements.GetAsync(id);
        }

        [HttpPost("approve/{id}")]
        [LogException("accept achievement #{id} changes")]
        public async Task<AchItemModel?> Approve(int id, ApprovalModel changes)
        {
            // The approval details come from the request body while the id comes from the route.
            return await Core.Achievements.ApproveChangesAsync(id, changes);
        }

        [HttpGet("confirm/{id}")]
        [LogException("confirm achievement #{id}")]
        public async Task<bool> Confirm(int id, bool confirmed)
        {
            // confirmed is read from the query string, and the service's boolean result is
            // returned.
            return await Core.Achievements.ConfirmAsync(id, confirmed);
        }

        [HttpGet("updatereviewstatus")]
        [LogException("update review status for achievement #{achId}")]
        public async Task<StaItemModel> UpdateReviewStatus(int achId, int? rStatusId = null)
        {
            // Omitting rStatusId passes null through to the service.
            return await Core.Achievements.UpdateReviewStatusAsync(achId, rStatusId);
        }

        [HttpPost("effort")]
        [LogException("set individual effort for achievement #{id}")]
        public async Task<bool> Effort(OwnerEffortModel effort)
        {
            // The service decides what the effort model targets, and the boolean reports its
            // outcome.
            return await Core.Achievements.SetOwnerEffortAsync(effort);
        }

        [HttpPost("incentive")]
        [LogException("set individual incentive for achievement #{id}")]
        public async Task<bool> Incentive(OwnerIncentiveModel incentive)
        {
            return await Core.Achievements.SetOwnerIncentiveAsync(incentive);
        }

        [HttpPost("review/{id}")]
        [LogException("save the Achievement Planning values")]
        public async Task<ReviewItemModel[]> Review(int id, ReviewItemModel[] review)
        {
            // The saved review items are returned as the service produced them.
            return await Core.Achievements.SaveReviewValuesAsync(id, review);
        }

        [HttpPost("image")]
        [LogException("upload an image for achievement #{id}")]
        public async Task<AttachmentModel> UploadImage(AttachmentModel attachment)
        {
            // The target achievement is taken from the attachment's ItemId rather than a route
            // value, so the body must carry it.
            return await Core.Achievements.UploadImageAsync(attachment.ItemId, attachment);
        }

        [HttpPost("cancreate")]
        [LogException("determine whether user can create an achievement")]
        public bool CanCreate()
        {
            // This action is synchronous and simply reports the service's permission check.
            return Core.Achievements.CanCreate();
        }
    }
}

/*
 * Manages review fields, their reusable values and the review values saved on achievements, as a
 * scoped service. Every method hands its arguments unchanged to Utility.Review, except
 * SetFieldAsync, which goes to Utility.Statuses. The class is declared for export under
 * IReviewService and ICoreService with DependencyScope.Scoped.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{

	[ServiceFilter]
	[ServiceExport(typeof(IReviewService), typeof(ICoreService), DependencyScope.Scoped)]
	public class ReviewService : CoreService, IReviewService
	{
		public ReviewService(CoreDependencies coreDependencies) : base(coreDependencies) { }

		[LogBefore("set the status #{id} field '{field}' to '{value}'")]
		public async Task<bool> SetFieldAsync(int id, string field, string value)
		{
			// Field and value are both strings here, so their meaning and checks belong to
			// Utility.Statuses.
			return await Utility.Statuses.SetFieldAsync(id, field, value);
		}

		[LogBefore("get a list of review fields.")]
		public async Task<ICollection<ReviewFieldModel>> GetFieldsAsync()
		{
			return await Utility.Review.GetFieldsAsync();
		}

		[LogBefore("get a review field ID=#{id}.")]
		public async Task<ReviewFieldModel> GetFieldAsync(int id)
		{
			return await Utility.Review.GetFieldAsync(id);
		}

		[LogBefore("create a review field.")]
		public async Task<ReviewFieldModel> CreateFieldAsync(ReviewFieldModel field)
		{
			return await Utility.Review.CreateFieldAsync(field);
		}

		[LogBefore("update a review field ID=#{field.Id}.")]
		public async Task<bool> UpdateFieldAsync(ReviewFieldModel field)
		{
			return await Utility.Review.UpdateFieldAsync(field);
		}

		[LogBefore("delete a review field ID=#{id}.")]
		public async Task<bool> DeleteFieldAsync(int id)
		{
			return await Utility.Review.DeleteFieldAsync(id);
		}

		[LogBefore("get a list of reusable values for review field ID=#{id}.")]
		public async Task<ICollection<ReviewValueModel>> GetReusableValuesAsync(int id)
		{
			// id is the review field whose reusable values are listed.
			return await Utility.Review.GetReusableValuesAsync(id);
		}

		[LogBefore("add a reusable value for review field ID=#{id}.")]
		public async Task<ReviewValueModel> AddReusableValueAsync(int id, ReviewValueModel value)
		{
			// id names the review field that gets the value, not the value itself.
			return await Utility.Review.AddReusableValueAsync(id, value);
		}

		[LogBefore("remove a reusable value ID=#{id}.")]
		public async Task<bool> RemoveReusableValueAsync(int id)
		{
			// Here id names the reusable value to remove, not a field.
			return await Utility.Review.RemoveReusableValueAsync(id);
		}

		[LogBefore("save review values for an achievement ID={achId}.")]
		public async Task<ReviewItemModel[]> SaveValuesForAchievementAsync(int achId, ReviewItemModel[] items)
		{
			// The whole array is saved in one call, and the array returned by Utility.Review is
			// passed back.
			return await Utility.Review.SaveValuesForAchievementAsync(achId, items);
		}

		[LogBefore("set a value for field '{fieldInternalRef}' on achievement ID={achId}.")]
		public async Task<ReviewItemModel[]> ApplyReviewValueToAchievementAsync(int achId, string fieldInternalRef)
		{
			// The field is chosen by its internal reference string rather than by its id.
			return await Utility.Review.ApplyReviewValueToAchievementAsync(achId, fieldInternalRef);
		}
	}
}

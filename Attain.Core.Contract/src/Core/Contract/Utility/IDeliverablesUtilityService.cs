/*
 * Declares deliverable helpers: creation and update take the caller's AttainDbContext as a
 * parameter, and a separate member builds description text from a deliverable list.
 */
using Attain.Contract.Models;
using Attain.Storage;
using Attain.Storage.Entities;

namespace Attain.Core.Contract.Utility;

public interface IDeliverablesUtilityService : IUtilityService, IServiceWithCache
{
	DeliverableModel GetDefault(bool first = false);

	/// <summary>
	/// The parent is passed both as an entity and as a nullable id; creation returns a bool, while
	/// update returns an int.
	/// </summary>
	bool CreateDeliverableItem(CORAch parentAch, int? parentAchId, DeliverableItemModel deliverable, AttainDbContext db);

	int UpdateDeliverableItem(DeliverableItemModel deliverable, AttainDbContext db);

	string CreateDescriptionFromDeliverables(IList<DeliverableItemModel> deliverables);
}

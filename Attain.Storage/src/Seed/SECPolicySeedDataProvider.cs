/*
 * Builds the role-to-item-type permission policy rows from data already in the database. It loads
 * five permission levels and seven roles, folds each level's linked permissions into one combined
 * mask, and then emits rows for Owner, Contributor and Viewer. Those rows cover every item type
 * whose subject is ach, except pdv, and pdv itself gets two Owner rows. Every lookup ends in an Id
 * access, so the permission, permission-level, level-to-permission and role seed data must already
 * be stored when GetEntities runs.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class SECPolicySeedDataProvider : SeedDataProviderWithContextBase<SECRoleToItemTypeToPermissionLevel, AttainDbContext>
{
	/// <summary>
	/// The selector picks six columns and leaves out PermissionLevelId and PermissionMask. These
	/// are the two values the Update calls below change while reusing the same six key values.
	/// </summary>
	public SECPolicySeedDataProvider()
		: base(e => new { e.RoleId, e.InheritanceRoleId, e.InheritanceLevel, e.TypeId, e.InheritanceType, e.Direction })
	{
	}

	public override IList<SeedItem<SECRoleToItemTypeToPermissionLevel>> GetEntities()
	{
		// Each lookup yields null when no level has that mask, and the first .Id use below then
		// throws NullReferenceException.
		var perLvlFull = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Full);
		var perLvlApprove = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Approve);
		var perLvlLink = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Link);
		var perLvlView = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.View);
		var perLvlContrib = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Contribute);
		// Each level's mask is the bitwise OR of the masks of the permissions linked to it. For
		// example, a level linked to Read and Update yields Read | Update. Starting from
		// (Permission)0 means a level with no links ends with an empty mask.
		var perLvlLinkMask = (Permission)0;
		foreach (var permission in db.Set<SECPermissionLevelToPermission>().Where(x => x.PermissionLevelId == perLvlLink.Id))
			perLvlLinkMask |= permission.Permission.Mask;
		var perLvlFullMask = (Permission)0;
		foreach (var permission in db.Set<SECPermissionLevelToPermission>().Where(x => x.PermissionLevelId == perLvlFull.Id))
			perLvlFullMask |= permission.Permission.Mask;
		var perLvlApproveMask = (Permission)0;
		foreach (var permission in db.Set<SECPermissionLevelToPermission>().Where(x => x.PermissionLevelId == perLvlApprove.Id))
			perLvlApproveMask |= permission.Permission.Mask;
		var perLvlViewMask = (Permission)0;
		foreach (var permission in db.Set<SECPermissionLevelToPermission>().Where(x => x.PermissionLevelId == perLvlView.Id))
			perLvlViewMask |= permission.Permission.Mask;
		var perLvlContribMask = (Permission)0;
		foreach (var permission in db.Set<SECPermissionLevelToPermission>().Where(x => x.PermissionLevelId == perLvlContrib.Id))
			perLvlContribMask |= permission.Permission.Mask;

		// Roles are found by Title, which SECRoleSeedDataProvider writes as nameof of the matching
		// Role member. Renaming either side breaks the match and leaves the variable null.
		var roleOwner = db.Set<SECRole>().FirstOrDefault(x => x.Title == nameof(Role.Owner));
		var roleContributor = db.Set<SECRole>().FirstOrDefault(x => x.Title == nameof(Role.Contributor));
		var roleManager = db.Set<SECRole>().FirstOrDefault(x => x.Title == nameof(Role.Manager));
		var roleReport = db.Set<SECRole>().FirstOrDefault(x => x.Title == nameof(Role.Report));
		var rolePeer = db.Set<SECRole>().FirstOrDefault(x => x.Title == nameof(Role.Peer));
		var roleViewer = db.Set<SECRole>().FirstOrDefault(x => x.Title == nameof(Role.Viewer));
		var roleLeader = db.Set<SECRole>().FirstOrDefault(X => X.Title == nameof(Role.Leader));

		var list = new List<SeedItem<SECRoleToItemTypeToPermissionLevel>>();

		// The follow entries are for all linked datatypes except for policy.
		foreach (var itemType in db.Set<REFType>().Where(x => x.Subject.InternalRef == nameof(AttainType.ach) && x.InternalRef != nameof(AttainType.pdv)))
		{
			// Owner gets six rows per item type: Full on its own items, Approve through Manager at
			// InheritanceLevel int.MaxValue, Link through Report at level 1, and View through Peer
			// at int.MaxValue. The last two are View rows through Viewer with Achievement
			// inheritance; they differ in Direction (Down with int.MaxValue, Up with 1), which
			// keeps their six-value keys distinct.
			list.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleOwner.Id,
				InheritanceRoleId = roleOwner.Id,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlFull.Id,
				PermissionMask = perLvlFullMask,
				Direction = LinkDirection.UpAndDown
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleOwner.Id,
				InheritanceRoleId = roleManager.Id,
				InheritanceLevel = int.MaxValue,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlApprove.Id,
				PermissionMask = perLvlApproveMask,
				Direction = LinkDirection.UpAndDown
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleOwner.Id,
				InheritanceRoleId = roleReport.Id,
				InheritanceLevel = 1,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlLink.Id,
				PermissionMask = perLvlLinkMask,
				Direction = LinkDirection.UpAndDown
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleOwner.Id,
				InheritanceRoleId = rolePeer.Id,
				InheritanceLevel = int.MaxValue,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlView.Id,
				PermissionMask = perLvlViewMask,
				Direction = LinkDirection.UpAndDown
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleOwner.Id,
				InheritanceRoleId = roleViewer.Id,
				InheritanceLevel = int.MaxValue,
				InheritanceType = InheritanceType.Achievement,
				Direction = LinkDirection.Down,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlView.Id,
				PermissionMask = perLvlViewMask
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleOwner.Id,
				InheritanceRoleId = roleViewer.Id,
				InheritanceLevel = 1,
				InheritanceType = InheritanceType.Achievement,
				Direction = LinkDirection.Up,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlView.Id,
				PermissionMask = perLvlViewMask
			});
		}

		// The follow entries are for policy.
		var policy = db.Set<REFType>().FirstOrDefault(x => x.InternalRef == nameof(AttainType.pdv));
		// Policy (pdv) is excluded from the loops and gets only two Owner rows: Full on itself and
		// Approve through Manager. If no REFType has that InternalRef, policy is null and
		// policy.Id throws.
		list.New(new SECRoleToItemTypeToPermissionLevel
		{
			RoleId = roleOwner.Id,
			InheritanceRoleId = roleOwner.Id,
			InheritanceType = InheritanceType.Individual,
			TypeId = policy.Id,
			PermissionLevelId = perLvlFull.Id,
			PermissionMask = perLvlFullMask,
			Direction = LinkDirection.UpAndDown
		})
		.New(new SECRoleToItemTypeToPermissionLevel
		{
			RoleId = roleOwner.Id,
			InheritanceRoleId = roleManager.Id,
			InheritanceLevel = int.MaxValue,
			InheritanceType = InheritanceType.Individual,
			TypeId = policy.Id,
			PermissionLevelId = perLvlApprove.Id,
			PermissionMask = perLvlApproveMask,
			Direction = LinkDirection.UpAndDown
		});

		// The follow entries are for all linked datatypes except for policy.
		foreach (var itemType in db.Set<REFType>().Where(x => x.Subject.InternalRef == nameof(AttainType.ach) && x.InternalRef != nameof(AttainType.pdv)))
		{
			// Each Contributor row is first added with the Link level and then followed by an
			// Update entry. That entry's anonymous object repeats the same six key values, and its
			// callback switches PermissionLevelId and PermissionMask to Contribute. The (int?)null
			// gives that anonymous member a type, since a bare null has none, and matches the New
			// row, which leaves InheritanceLevel unset.
			list.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleContributor.Id,
				InheritanceRoleId = roleContributor.Id,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlLink.Id,
				PermissionMask = perLvlLinkMask,
				Direction = LinkDirection.UpAndDown
			}).Update(new { RoleId = roleContributor.Id, InheritanceRoleId = roleContributor.Id, InheritanceType = InheritanceType.Individual, TypeId = itemType.Id, InheritanceLevel = (int?)null, Direction = LinkDirection.UpAndDown }, p =>
			{
				p.PermissionLevelId = perLvlContrib.Id;
				p.PermissionMask = perLvlContribMask;
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleContributor.Id,
				InheritanceRoleId = roleManager.Id,
				InheritanceLevel = int.MaxValue,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlLink.Id,
				PermissionMask = perLvlLinkMask,
				Direction = LinkDirection.UpAndDown
			}).Update(new { RoleId = roleContributor.Id, InheritanceRoleId = roleManager.Id, InheritanceType = InheritanceType.Individual, TypeId = itemType.Id, InheritanceLevel = int.MaxValue, Direction = LinkDirection.UpAndDown }, p =>
			{
				// Same switch as above, for the row inherited through Manager at InheritanceLevel
				// int.MaxValue, so its Update key repeats int.MaxValue.
				p.PermissionLevelId = perLvlContrib.Id;
				p.PermissionMask = perLvlContribMask;
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleContributor.Id,
				InheritanceRoleId = roleViewer.Id,
				InheritanceLevel = int.MaxValue,
				InheritanceType = InheritanceType.Achievement,
				Direction = LinkDirection.Down,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlView.Id,
				PermissionMask = perLvlViewMask
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleContributor.Id,
				InheritanceRoleId = roleViewer.Id,
				InheritanceLevel = 1,
				InheritanceType = InheritanceType.Achievement,
				Direction = LinkDirection.Up,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlView.Id,
				PermissionMask = perLvlViewMask
			});
		}

		// The follow entries are for all linked datatypes except for policy.
		foreach (var itemType in db.Set<REFType>().Where(x => x.Subject.InternalRef == nameof(AttainType.ach) && x.InternalRef != nameof(AttainType.pdv)))
		{
			// Viewer holds only the View level: on its own items and through Manager at
			// InheritanceLevel int.MaxValue.
			list.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleViewer.Id,
				InheritanceRoleId = roleViewer.Id,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlView.Id,
				PermissionMask = perLvlViewMask,
				Direction = LinkDirection.UpAndDown
			})
			.New(new SECRoleToItemTypeToPermissionLevel
			{
				RoleId = roleViewer.Id,
				InheritanceRoleId = roleManager.Id,
				InheritanceLevel = int.MaxValue,
				InheritanceType = InheritanceType.Individual,
				TypeId = itemType.Id,
				PermissionLevelId = perLvlView.Id,
				PermissionMask = perLvlViewMask,
				Direction = LinkDirection.UpAndDown
			});
		}

		// The list holds Owner rows for the non-policy types first, then the two policy rows, then
		// Contributor rows and Viewer rows. Each foreach runs its own REFType query.
		return list;
	}
}

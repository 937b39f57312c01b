/*
 * Supplies the six fixed permission rows, one for each Permission member used here. Each row is
 * titled with the member's name, except LinkUp and LinkDown, which get spaced titles. The priority
 * attribute places this provider in the Permissions seeding step. SECPolicySeedDataProvider later
 * reads these masks through the permission-level links.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Permissions)]
public class SECPermissionSeedDataProvider : SeedDataProviderBase<SECPermission>
{
	/// <summary>
	/// The base receives a selector that picks Mask, not Title.
	/// </summary>
	public SECPermissionSeedDataProvider()
		: base(e => e.Mask)
	{
	}

	public override IList<SeedItem<SECPermission>> GetEntities()
	{
		return new List<SeedItem<SECPermission>>()
			.New(new SECPermission { Title = nameof(Permission.Read), Mask = Permission.Read })
			.New(new SECPermission { Title = nameof(Permission.Update), Mask = Permission.Update })
			.New(new SECPermission { Title = "Link Up", Mask = Permission.LinkUp })
			.New(new SECPermission { Title = "Link Down", Mask = Permission.LinkDown })
			.New(new SECPermission { Title = nameof(Permission.Approve), Mask = Permission.Approve })
			.New(new SECPermission { Title = nameof(Permission.Contribute), Mask = Permission.Contribute });
	}
}

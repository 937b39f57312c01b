/*
 * Supplies the eight roles, each titled with nameof of its Role member, and marks only Owner as
 * Primary. SECPolicySeedDataProvider looks roles up by these titles, so the titles and the Role
 * enum names must stay in step. The Roles priority attribute places this provider in that seeding
 * step.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Roles)]
public class SECRoleSeedDataProvider : SeedDataProviderBase<SECRole>
{
	/// <summary>
	/// As with permissions, the base gets a selector that picks Mask.
	/// </summary>
	public SECRoleSeedDataProvider()
		: base(e => e.Mask)
	{
	}
	
	public override IList<SeedItem<SECRole>> GetEntities()
	{
		return new List<SeedItem<SECRole>>()
			.New(new SECRole { Title = nameof(Role.Administrator), Mask = Role.Administrator })
			.New(new SECRole { Title = nameof(Role.Leader), Mask = Role.Leader })
			.New(new SECRole { Title = nameof(Role.Owner), Mask = Role.Owner, Primary = true })
			.New(new SECRole { Title = nameof(Role.Peer), Mask = Role.Peer })
			.New(new SECRole { Title = nameof(Role.Manager), Mask = Role.Manager })
			.New(new SECRole { Title = nameof(Role.Report), Mask = Role.Report })
			.New(new SECRole { Title = nameof(Role.Contributor), Mask = Role.Contributor })
			.New(new SECRole { Title = nameof(Role.Viewer), Mask = Role.Viewer });
	}
}

/*
 * Supplies the five permission-level rows Full, Approve, Link, View and Contribute, each pairing a
 * title with its PermissionLevel enum value. The constructor gives the base class Mask as each
 * item's key selector, and the attribute tags the provider with the PermissionLevels priority.
 */
namespace Attain.Storage.Seed
{
	using Attain.Contract.Enums;
	using Attain.Storage.Contract;
	using Attain.Storage.Entities;
	using Microsoft.Extensions.DependencyInjection;
	using System.Collections.Generic;

	/// <summary>
	/// Seeds the SECPermissionLevel entities
	/// </summary>
	[Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.PermissionLevels)]
    public class SECPermissionLevelSeedDataProvider : SeedDataProviderBase<SECPermissionLevel>
	{

		/// <summary>
		/// Base constructor
		/// </summary>
		public SECPermissionLevelSeedDataProvider() : base(e => e.Mask)
		{
		}

		/// <summary>
		/// Returns a list of SECPermissionLevel entities to seed
		/// </summary>
		/// <returns></returns>
		public override IList<SeedItem<SECPermissionLevel>> GetEntities()
		{
			// Each New call appends one item and returns the list for the next call. The mapping
			// provider later finds these rows by Mask with FirstOrDefault, so each Mask here must
			// be unique for that lookup to hit the intended row.
			return new List<SeedItem<SECPermissionLevel>>()
				.New(new SECPermissionLevel()
				{
					Title = "Full",
					Mask = PermissionLevel.Full
				})
				.New(new SECPermissionLevel()
				{
					Title = "Approve",
					Mask = PermissionLevel.Approve
				})
				.New(new SECPermissionLevel()
				{
					Title = "Link",
					Mask = PermissionLevel.Link
				})
				.New(new SECPermissionLevel()
				{
					Title = "View",
					Mask = PermissionLevel.View
				})
                .New(new SECPermissionLevel()
                {
                    Title = "Contribute",
                    Mask = PermissionLevel.Contribute
                });
		}
	}
}

/*
 * Supplies the four active signal-type reference rows as seed items for the shared seed base
 * class, each identified by its InternalRef slug.
 */
using System.Collections.Generic;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
	[Export(typeof(ISeedDataProvider))]
	public class REFSignalTypeSeedDataProvider : SeedDataProviderBase<REFSignalType>
	{
		/// <summary>
		/// The key selector makes InternalRef the identity of each row, so editing a slug changes
		/// which row a seed item refers to, not just its text.
		/// </summary>
		public REFSignalTypeSeedDataProvider() : base(e => e.InternalRef) { }

		public override IList<SeedItem<REFSignalType>> GetEntities()
		{
			// Each New call adds one item and hands back a list the next call chains on, so the
			// four items come out in the order written here.
			return new List<SeedItem<REFSignalType>>()
				.New(new REFSignalType()
				{
					InternalRef = "outcome-risk",
					Title = "Outcome Risk",
					Description = "Open achievements with stale activity, missing dependencies, or status inconsistencies.",
					Active = true
				})
				.New(new REFSignalType()
				{
					InternalRef = "ownership-and-accountability",
					Title = "Ownership & Accountability",
					Description = "Achievements that lack an owner or have experienced high owner churn.",
					Active = true
				})
				.New(new REFSignalType()
				{
					InternalRef = "dependency-fragility",
					Title = "Dependency Fragility",
					Description = "Achievements with structural fragility: single points of failure, excessive fan-in, deep dependency chains, or no parallel support paths.",
					Active = true
				})
				.New(new REFSignalType()
				{
					InternalRef = "missing-coverage",
					Title = "Missing Coverage",
					Description = "Accepted sources with weak or missing semantic alignment to open achievements.",
					Active = true
				});
		}
	}
}

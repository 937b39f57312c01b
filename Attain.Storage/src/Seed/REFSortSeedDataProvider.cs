/*
 * Builds the sort-option reference rows for two subjects, achievements and individuals, as seed
 * items keyed by InternalRef. A lazily supplied RoleConfigurator is only read when GetEntities
 * runs, where it turns the subject names into the ids every row carries. Each achievement row from
 * ref 1 to 16 pairs a New entry with an Update call. The Update is keyed by the same number
 * written as text, and its lambda sets a dash-style title and the subject, plus Default on two
 * rows and Active on one. The remaining rows have only a New entry.
 */
using System.Collections.Generic;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
	[Export(typeof(ISeedDataProvider))]
	public class REFSortSeedDataProvider : SeedDataProviderBase<REFSort>
	{
		/// <summary>
		/// Held as Lazy so building this provider does not create the RoleConfigurator; the value
		/// is produced on the first read through RC and reused after that.
		/// </summary>
		private System.Lazy<RoleConfigurator> _lazyRoleConfigurator;

		private RoleConfigurator RC { get { return this._lazyRoleConfigurator.Value; } }

		/// <summary>
		/// Rows are keyed by InternalRef, which is an integer here, while the Update calls below
		/// name the same rows by its string form, such as "11" for ref 11.
		/// </summary>
		public REFSortSeedDataProvider(System.Lazy<RoleConfigurator> lazyRoleConfigurator) : base(e => e.InternalRef)
		{
			this._lazyRoleConfigurator = lazyRoleConfigurator;
		}

		public override IList<SeedItem<REFSort>> GetEntities()
		{
			// Both subject ids are looked up once per GetEntities call and reused for every row
			// below: achievement rows take subAch and individual rows take subInd.
			var subAch = RC.GetSubject("Achievement").Id;
			var subInd = RC.GetSubject("Individual").Id;

			// InternalRef and Order are set independently. Achievement rows run Order 1 to 18, but
			// refs 22 and 23 take Orders 17 and 18. Individual rows, refs 17 to 21, restart Order
			// at 1. Refs 5 and 6 are seeded inactive. Refs 22 and 23 have no Update, so only their
			// New titles apply. For achievements, the Update lambdas set Default to false on ref 1
			// and to true on ref 11. For individuals, ref 17 is created with Default true.
			// Together these mark ref 11 and ref 17 as the default for their subjects.
			return new List<SeedItem<REFSort>>()
				.New(new REFSort() { InternalRef = 1, Active = true, Order = 1, SubjectId = subAch, Title = "End Date: Oldest to Newest" }).Update("1", x => {x.Title = "End Date - Oldest to Newest"; x.SubjectId = subAch; x.Default = false; })
				.New(new REFSort() { InternalRef = 2, Active = true, Order = 2, SubjectId = subAch, Title = "End Date: Newest to Oldest" }).Update("2", x => {x.Title = "End Date - Newest to Oldest"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 3, Active = true, Order = 3, SubjectId = subAch, Title = "Start Date: Oldest to Newest" }).Update("3", x => {x.Title = "Start Date - Oldest to Newest"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 4, Active = true, Order = 4, SubjectId = subAch, Title = "Start Date: Newest to Oldest" }).Update("4", x => {x.Title = "Start Date - Newest to Oldest"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 5, Active = false, Order = 5, SubjectId = subAch, Title = "Next Date: Oldest to Newest" }).Update("5", x => {x.Title = "Next Date - Oldest to Newest"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 6, Active = false, Order = 6, SubjectId = subAch, Title = "Next Date: Newest to Oldest" }).Update("6", x => {x.Title = "Next Date - Newest to Oldest"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 7, Active = true, Order = 7, SubjectId = subAch, Title = "Last Modified Date: Oldest to Newest" }).Update("7", x => {x.Title = "Modified Date - Oldest to Newest"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 8, Active = true, Order = 8, SubjectId = subAch, Title = "Last Modified Date: Newest to Oldest" }).Update("8", x => {x.Title = "Modified Date - Newest to Oldest"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 9, Active = true, Order = 9, SubjectId = subAch, Title = "Title: A to Z" }).Update("9", x => {x.Title = "Title - A to Z"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 10, Active = true, Order = 10, SubjectId = subAch, Title = "Title: Z to A" }).Update("10", x => {x.Title = "Title - Z to A"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 11, Active = true, Order = 11, SubjectId = subAch, Title = "Status" }).Update("11", x => {x.Title = "Status - Rank High to Low"; x.SubjectId = subAch; x.Default = true; })
				.New(new REFSort() { InternalRef = 12, Active = true, Order = 12, SubjectId = subAch, Title = "Approve Required" }).Update("12", x => {x.Title = "Approval - Yes to No"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 13, Active = true, Order = 13, SubjectId = subAch, Title = "Individual: A to Z" }).Update("13", x => {x.Title = "Owner - A to Z"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 14, Active = true, Order = 14, SubjectId = subAch, Title = "Individual: Z to A" }).Update("14", x => {x.Title = "Owner - Z to A"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 15, Active = true, Order = 15, SubjectId = subAch, Title = "Priority" }).Update("15", x => {x.Title = "Priority - High to Low"; x.SubjectId = subAch; x.Active = true; })
				.New(new REFSort() { InternalRef = 16, Active = true, Order = 16, SubjectId = subAch, Title = "Review" }).Update("16", x => {x.Title = "Review - Rank High to Low"; x.SubjectId = subAch; })
				.New(new REFSort() { InternalRef = 22, Active = true, Order = 17, SubjectId = subAch, Title = "Completion - High to Low" })
				.New(new REFSort() { InternalRef = 23, Active = true, Order = 18, SubjectId = subAch, Title = "Completion - Low to High" })
				.New(new REFSort() { InternalRef = 17, Active = true, Order = 1, SubjectId = subInd, Title = "Individual Name - A to Z", Default = true })
				.New(new REFSort() { InternalRef = 18, Active = true, Order = 2, SubjectId = subInd, Title = "Individual Name - Z to A" })
				.New(new REFSort() { InternalRef = 19, Active = true, Order = 3, SubjectId = subInd, Title = "Manager Name - A to Z" })
				.New(new REFSort() { InternalRef = 20, Active = true, Order = 4, SubjectId = subInd, Title = "Manager Name - Z to A" })
				.New(new REFSort() { InternalRef = 21, Active = true, Order = 5, SubjectId = subInd, Title = "Status - Active First" });
		}
	}
}

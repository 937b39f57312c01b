/*
 * Holds name fields, a status and a type, with navigation collections to department links and
 * accounts. OnCreateHistory copies the names and both keys into CORIndHistory. The collections are
 * not copied, so changes to them leave no trace in this history type.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {
	public class CORInd : VersionableWithHistory<CORIndHistory> {
		public override int Id { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string PreferredName { get; set; }
		/// <summary>
		/// Prefix and Suffix may be null, and the snapshot copies a null through unchanged.
		/// </summary>
		public string? Prefix { get; set; }
		public string? Suffix { get; set; }
		[ForeignKey("Status")]
		public int StatusId { get; set; }
		public virtual REFStatus Status { get; set; }
		[ForeignKey("ItemType")]
		public int TypeId { get; set; }
		public virtual REFType ItemType { get; set; }
		//Defining-navigation-properties
		public virtual ICollection<CORIndToDepartment> IndToDepartment { get; set; }
		public virtual ICollection<CORAccount> Accounts { get; set; }

		//history
		protected override void OnCreateHistory(CORIndHistory history) {
			history.FirstName = FirstName;
			history.MiddleName = MiddleName;
			history.LastName = LastName;
			history.PreferredName = PreferredName;
			history.Prefix = Prefix;
			history.Suffix = Suffix;
			// As in CORAch, a loaded navigation's Id is preferred over the scalar key. For
			// example, StatusId 3 with Status.Id 5 records 5, and a null Status records 3; TypeId
			// works the same way.
			history.StatusId = Status?.Id ?? StatusId;
			history.TypeId =ItemType?.Id ?? TypeId;
		}
	}

	//DATABASE HISTORY TABLE
	public class CORIndHistory : History {
		public int Id { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string PreferredName { get; set; }
		public string Prefix { get; set; }
		public string Suffix { get; set; }
		public int StatusId { get; set; }
		public int TypeId { get; set; }

		/// <summary>
		/// Writes the source record's key into Id, which OnCreateHistory does not set.
		/// </summary>
		public override void SetRecordId(int id) => Id = id;
	}
}

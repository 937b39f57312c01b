/*
 * Holds a department title and an Active flag. OnCreateHistory copies both into
 * CORDepartmentHistory, while Id is handled through GetRecordId and SetRecordId rather than the
 * copy.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities {
	public class CORDepartment : VersionableWithHistory<CORDepartmentHistory> {
		public override int Id { get; set; }
		public string Title { get; set; }
		//Whether or not the department is still active
		public bool Active { get; set; }

		public override int GetRecordId() => Id;

		//history
		protected override void OnCreateHistory(CORDepartmentHistory history) {
			history.Title = Title;
			history.Active = Active;
		}
	}
	//DATABASE HISTORY TABLE
	public class CORDepartmentHistory: History {
		public int Id {get;set;}
		public string Title {get;set;}
		public bool Active {get;set;}

		public override void SetRecordId(int id) => Id = id;
	}
}

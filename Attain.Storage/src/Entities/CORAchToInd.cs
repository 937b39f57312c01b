/*
 * Links a CORAch to a CORInd under a SECRole, with a link type and optional effort and incentive
 * numbers. The history override copies every field into CORAchToIndHistory, including the obsolete
 * permission members. The three foreign keys are declared through ForeignKey attributes that name
 * their navigations.
 */
using Attain.Storage.Contract;
using Attain.Contract.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToInd: LinkWithHistory<CORAchToIndHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Ind")]
		public int IndId { get; set; }
		[ForeignKey("Role")]
		public int RoleId { get; set; }
		public int LinkTypeId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual CORInd Ind { get; set; }
		public virtual SECRole Role { get; set; }
		/// <summary>
		/// Members marked Obsolete stay mapped and are still copied into history. Removing one
		/// means changing this entity, the override and CORAchToIndHistory together, and using them
		/// elsewhere raises Obsolete warnings.
		/// </summary>
		[Obsolete, ForeignKey("PermissionLevel")]
		public int PermissionLevelId { get; set; }
		[Obsolete]
		public virtual SECPermissionLevel PermissionLevel { get; set; }
		[Obsolete]
		public PermissionLevel PermissionLevelMask { get; set; }
		[Obsolete]
		public Permission PermissionMask { get; set; }
		/// <summary>
		/// These three values are copied as they are, so a null stays null in the history row.
		/// </summary>
		public int? MinEffort { get; set; }
		public int? MaxEffort { get; set; }
		public int? Incentive { get; set; }
		//history
		protected override void OnCreateLinkHistory(CORAchToIndHistory history) {
			history.AchId = AchId;
			history.IndId = IndId;
			history.RoleId = RoleId;
			history.LinkTypeId = LinkTypeId;
			history.PermissionLevelId = PermissionLevelId;
			history.PermissionLevelMask = PermissionLevelMask;
			history.PermissionMask = PermissionMask;
			history.MinEffort = MinEffort;
			history.MaxEffort = MaxEffort;
			history.Incentive = Incentive;
		}
	}

	public class CORAchToIndHistory: LinkHistory {
		public int AchId {get;set;}
		public int IndId {get;set;}
		public int RoleId {get;set;}
		public int LinkTypeId {get;set;}
		public int PermissionLevelId {get;set;}
		public Attain.Contract.Enums.PermissionLevel PermissionLevelMask {get;set;}
		public Permission PermissionMask {get;set;}
		public int? MinEffort {get;set;}
		public int? MaxEffort {get;set;}
		public int? Incentive {get;set;}
	}
}

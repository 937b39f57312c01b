/*
 * Defines a versioned item type that belongs to a SECSubject, plus its history class inside a
 * History region. Besides a title and Active/Default/Order, the type holds integer option values,
 * date-clearing flags, an AutoLinkTypeId, visibility flags and an optional TypeMask. It links to
 * statuses through TypToSta. OnCreateHistory copies the scalar values and SubjectId into
 * REFTypeHistory, but not Id or the navigations.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;
public class REFType : VersionableWithHistory<REFTypeHistory>
{
	public override int Id { get; set; }
	public string InternalRef { get; set; }
	public string Title { get; set; }

    [ForeignKey("Subject")]
    public int SubjectId { get; set; }

    public bool BuiltIn { get; set; }
	public bool Active { get; set; }
	public bool Default { get; set; }
	public int Order { get; set; }
	public bool ReqAgreeNote { get; set; }
	public int DeliverableOption { get; set; }
	public int TargetOption { get; set; }
	public int IndicatorOption { get; set; }
	public bool ClearDates { get; set; }
	public bool AutoClearDates { get; set; }
	/// <summary>
	/// AutoLinkTypeId is a plain int with no ForeignKey attribute or navigation property, so this
	/// class declares no relation for it.
	/// </summary>
	public int AutoLinkTypeId { get; set; }
	public bool IndLinkRequired { get; set; }
	public bool ManagersHidden { get; set; }
	public bool PeersHidden { get; set; }
	/// <summary>
	/// Unlinkable has no matching property in REFTypeHistory and is not copied in OnCreateHistory,
	/// so snapshots do not record it.
	/// </summary>
	public bool Unlinkable { get; set; }
	public TypeMask? Mask { get; set; }

	public virtual SECSubject Subject { get; set; } = default!;
	/// <summary>
	/// TypToSta holds the REFTypeToStatus link rows for this type. Those rows have their own link
	/// history class and are not part of this type's snapshot.
	/// </summary>
	public virtual ICollection<REFTypeToStatus> TypToSta { get; set; }


	protected override void OnCreateHistory(REFTypeHistory history)
	{
		history.InternalRef = InternalRef;
		history.Title = Title;
		history.SubjectId = SubjectId;
		history.BuiltIn = BuiltIn;
		history.Active = Active;
		history.Default = Default;
		history.Order = Order;
		history.ReqAgreeNote = ReqAgreeNote;
		history.DeliverableOption = DeliverableOption;
		history.TargetOption = TargetOption;
		history.IndicatorOption = IndicatorOption;
		history.ClearDates = ClearDates;
		history.AutoClearDates = AutoClearDates;
		history.AutoLinkTypeId = AutoLinkTypeId;
		history.IndLinkRequired = IndLinkRequired;
		history.ManagersHidden = ManagersHidden;
		history.PeersHidden = PeersHidden;
		history.Mask = Mask;
	}
}

#region History
public class REFTypeHistory : History
{
	public int Id { get; set; }
	public string? InternalRef { get; set; }
	public string? Title { get; set; }
	public int SubjectId { get; set; }
	public bool BuiltIn { get; set; }
	public bool Active { get; set; }
	public bool Default { get; set; }
	public int Order { get; set; }
	public bool ReqAgreeNote { get; set; }
	public int DeliverableOption { get; set; }
	public int TargetOption { get; set; }
	public int IndicatorOption { get; set; }
	public bool ClearDates { get; set; }
	public bool AutoClearDates { get; set; }
	public int AutoLinkTypeId { get; set; }
	public bool IndLinkRequired { get; set; }
	public bool ManagersHidden { get; set; }
	public bool PeersHidden { get; set; }
	public TypeMask? Mask { get; set; }
	public override void SetRecordId(int id) { Id = id; }
}
#endregion

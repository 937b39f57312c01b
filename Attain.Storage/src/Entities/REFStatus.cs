/*
 * Defines a versioned status that has a nullable TypeId for an item type and a non-nullable
 * SubjectId for its SECSubject, plus its history class inside a History region. OnCreateHistory
 * copies the scalar values into REFStatusHistory but not Id. It takes the type key from the loaded
 * ItemType when one is present.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;
public class REFStatus : VersionableWithHistory<REFStatusHistory>
{ 
	public override int Id { get; set; }
	public string? InternalRef { get; set; }
	public string? Title { get; set; }
	public string? Color { get; set; }
	public bool Open { get; set; }
	public bool Active { get; set; }
	public bool Default { get; set; }
	public int Order { get; set; }
	public bool Achieved { get; set; }

	public bool ReqAgreeNote { get; set; }
	public StatusRequires Requires { get; set; }

	[ForeignKey("ItemType")]
	public int? TypeId { get; set; }
	public virtual REFType ItemType { get; set; }

    [ForeignKey("Subject")]
    public int SubjectId { get; set; }
    public virtual SECSubject Subject { get; set; } = default!;

   

    protected override void OnCreateHistory(REFStatusHistory history)
	{
		history.Title = Title;
		history.Color = Color;
		history.Open = Open;
		history.Active = Active;
		history.Default = Default;
		history.Order = Order;
		// Prefers the navigation's Id over the scalar key. If TypeId is 3 but ItemType has been
		// set to a type with Id 7 and the key has not yet been updated, history records 7. If
		// ItemType is null, it falls back to TypeId, which can itself be null.
		history.TypeId = ItemType is null
							? TypeId
                            : ItemType.Id;
		history.SubjectId = SubjectId;
		history.ReqAgreeNote = ReqAgreeNote;
		history.Achieved = Achieved;
		history.InternalRef = InternalRef;
		history.Requires = Requires;
	}
}

#region History
public class REFStatusHistory : History
{
	public int Id { get; set; }
	public string? InternalRef { get; set; }
	public string? Title { get; set; }
	public string? Color { get; set; }
	public bool Open { get; set; }
	public bool Active { get; set; }
	public bool Default { get; set; }
	public int Order { get; set; }
	public bool Achieved { get; set; }
	public int? TypeId { get; set; }
	public int SubjectId { get; set; }

	public bool ReqAgreeNote { get; set; }
	public StatusRequires Requires { get; set; }

	public override void SetRecordId(int id) { Id = id; }
}
#endregion

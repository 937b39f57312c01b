/*
 * Defines a versioned sort entry that belongs to a SECSubject through SubjectId. GetRecordId
 * reports the entity's Id. OnCreateHistory copies InternalRef, Title, Order, the Active and
 * Default flags and SubjectId into a REFSortHistory, leaving out the Subject navigation.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;
public class REFSort : VersionableWithHistory<REFSortHistory>
{
	public override int Id { get; set; }
	public int InternalRef { get; set; }
	public string Title { get; set; }
	public bool Active { get; set; }
	public bool Default { get; set; }
	public int Order { get; set; }

    [ForeignKey("Subject")]
    public int SubjectId { get; set; }
    public virtual SECSubject Subject { get; set; } = default!;

    public override int GetRecordId()
	{
		return Id;
	}


	protected override void OnCreateHistory(REFSortHistory history)
	{
		history.InternalRef = InternalRef;
		history.Title = Title;
		history.Order = Order;
		history.Active = Active;
		history.Default = Default;
		history.SubjectId = SubjectId;
	}
}

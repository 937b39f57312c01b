/*
 * Defines a versioned link type between two SECSubject records, Subject1 and Subject2, plus its
 * history class. The link type has titles for each side, a Direction, an InternalRef and
 * Active/Default flags. OnCreateHistory copies the scalar values and both subject keys but not the
 * navigation objects.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFLinkType : VersionableWithHistory<REFLinkTypeHistory>
{
	public override int Id { get; set; }
	public string Title { get; set; }
	public string Title1 { get; set; }
	public string LinkedTitle1 { get; set; }
	public string Title2 { get; set; }
	public string LinkedTitle2 { get; set; }
	public int InternalRef { get; set; }
	public int Direction { get; set; }
	public bool Active { get; set; }
	public bool Default { get; set; }

    [ForeignKey("Subject1")]
    public int Subject1Id { get; set; }
    /// <summary>
    /// default! sets the navigation to null while silencing the nullable warning. It therefore
    /// stays null until it is loaded or assigned, so read Subject1Id when only the key is needed.
    /// </summary>
    public virtual SECSubject Subject1 { get; set; } = default!;

    [ForeignKey("Subject2")]
    public int Subject2Id { get; set; }
    public virtual SECSubject Subject2 { get; set; } = default!;

    /// <summary>
    /// Id is not copied here. REFLinkTypeHistory receives its Id through SetRecordId rather than
    /// from this method.
    /// </summary>
    protected override void OnCreateHistory(REFLinkTypeHistory history)
	{
		history.Title = Title;
		history.Title1 = Title1;
		history.LinkedTitle1 = LinkedTitle1;
		history.Title2 = Title2;
		history.LinkedTitle2 = LinkedTitle2;
		history.InternalRef = InternalRef;
		history.Direction = Direction;
		history.Active = Active;
		history.Default = Default;
		history.Subject1Id = Subject1Id;
		history.Subject2Id = Subject2Id;
	}
}

public class REFLinkTypeHistory : History
{
	public int Id { get; set; }
	public string? Title { get; set; }
	public string? Title1 { get; set; }
	public string? LinkedTitle1 { get; set; }
	public string? Title2 { get; set; }
	public string? LinkedTitle2 { get; set; }
	public int InternalRef { get; set; }
	public int Direction { get; set; }
	public bool Active { get; set; }
	public bool Default { get; set; }
	public int Subject1Id { get; set; }
	public int Subject2Id { get; set; }
	public override void SetRecordId(int id) { Id = id; }
}

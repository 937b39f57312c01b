/*
 * Joins an item type to a link type and carries a Default flag on the link itself. ForeignKey
 * attributes pair TypeId with ItemType and LinkTypeId with LinkType. OnCreateLinkHistory copies
 * both keys and Default into REFTypeToLinkTypeHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFTypeToLinkType : LinkWithHistory<REFTypeToLinkTypeHistory>
{
	[ForeignKey("ItemType")]
	public int TypeId { get; set; }
	public virtual REFType ItemType { get; set; }


    [ForeignKey("LinkType")]
	public int LinkTypeId { get; set; }
	public virtual REFLinkType LinkType { get; set; }

	public bool Default { get; set; }

	protected override void OnCreateLinkHistory(REFTypeToLinkTypeHistory history)
	{
		history.TypeId = TypeId;
		history.LinkTypeId = LinkTypeId;
		history.Default = Default;
	}
}

public class REFTypeToLinkTypeHistory : LinkHistory
{
	public int TypeId { get; set; }
	public int LinkTypeId { get; set; }
	public bool Default { get; set; }
}

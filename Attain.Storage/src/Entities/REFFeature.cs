/*
 * Defines a versioned feature with an integer InternalRef, a Title and an Order, plus its history
 * class. OnCreateHistory copies all four values, Id included, into REFFeatureHistory, whose
 * SetRecordId writes the same Id property.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;
public class REFFeature : VersionableWithHistory<REFFeatureHistory>
{
	public override int Id { get; set; }
	public string Title { get; set; }
	public int InternalRef { get; set; }
	public int Order { get; set; }


	protected override void OnCreateHistory(REFFeatureHistory history)
	{
		history.Id = Id;
		history.Title = Title;
		history.InternalRef = InternalRef;
		history.Order = Order;
	}

}

public class REFFeatureHistory : History
{
	public int Id { get; set; }
	public string? Title { get; set; }
	public int InternalRef { get; set; }
	public int Order { get; set; }

	public override void SetRecordId(int id) { Id = id; }

}

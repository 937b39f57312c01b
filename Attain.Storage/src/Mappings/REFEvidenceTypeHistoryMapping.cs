/*
 * Maps REFEvidenceTypeHistory through HistoryMapping under the name "REFEvidenceType_History" and
 * names its five columns, Id included, in OnConfigureHistory.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFEvidenceTypeHistoryMapping() : HistoryMapping<REFEvidenceTypeHistory>("REFEvidenceType_History"), IAttainStorageMapping
{
	protected override void OnConfigureHistory(EntityTypeBuilder<REFEvidenceTypeHistory> builder)
	{
		Property(e => e.Id)
			.HasColumnName("Id");
		// The 50- and 200-character limits on InternalRef and Title match the REFEvidenceType
		// mapping, but nothing here is required or unique.
		Property(e => e.InternalRef)
			.HasColumnName("InternalRef")
			.HasMaxLength(50);
		Property(e => e.Title)
			.HasColumnName("Title")
			.HasMaxLength(200);
		Property(e => e.Description)
			.HasColumnName("Description");
		Property(e => e.Active)
			.HasColumnName("Active");
	}
}

/*
 * Maps REFEvidenceType entities through VersionableMapping with the name "REFEvidenceType" and the
 * Id key, making all four columns required and InternalRef unique.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFEvidenceTypeMapping() : VersionableMapping<REFEvidenceType>(
	"REFEvidenceType",
	e => e.Id), IAttainStorageMapping
{
	protected override void OnConfigureVersionable(EntityTypeBuilder<REFEvidenceType> builder)
	{
		// InternalRef is capped at 50 characters and Title at 200; REFEvidenceTypeHistory uses the
		// same limits.
		Property(e => e.InternalRef)
			.HasColumnName("InternalRef")
			.HasMaxLength(50)
			.IsRequired();
		Property(e => e.Title)
			.HasColumnName("Title")
			.HasMaxLength(200)
			.IsRequired();
		Property(e => e.Description)
			.HasColumnName("Description")
			.IsRequired();
		Property(e => e.Active)
			.HasColumnName("Active")
			.IsRequired();
		// Because of the unique index, two evidence types cannot share an InternalRef, and saving
		// a duplicate fails at the database.
		HasIndex(e => e.InternalRef).IsUnique().HasDatabaseName("UX_REFEvidenceType_InternalRef");
	}
}

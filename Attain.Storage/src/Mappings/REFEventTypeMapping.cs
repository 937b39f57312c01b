/*
 * Maps REFEventType entities through VersionableMapping with the name "REFEventType" and the Id
 * key; InternalRef is required, capped at 100 characters and unique.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFEventTypeMapping() : VersionableMapping<REFEventType>(
	"REFEventType",
	e => e.Id), IAttainStorageMapping
{
	protected override void OnConfigureVersionable(EntityTypeBuilder<REFEventType> builder)
	{
		builder.Property(e => e.InternalRef)
			.HasColumnName("InternalRef")
			.IsRequired()
			.HasMaxLength(100);
		builder.Property(e => e.Title)
			.HasColumnName("Title")
			.IsRequired();
		// Saving a second REFEventType whose InternalRef is already stored fails at the database.
		builder.HasIndex(e => e.InternalRef)
			.IsUnique()
			.HasDatabaseName("IX_EventTypInternalId");
	}
}

/*
 * Maps SECSubject for EF Core. The constructor gives VersionableMapping the name "SECSubject" and
 * Id as the key, and OnConfigureVersionable adds Title and InternalRef as required columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECSubject"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECSubjectMapping : VersionableMapping<SECSubject>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECSubjectMapping"/> instance.
    /// </summary>
	public SECSubjectMapping()
		: base("SECSubject", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<SECSubject> builder)
	{
		builder.Property(e => e.Title)
			.IsRequired()
			.HasColumnName("Title");

		// IsRequired makes InternalRef non-nullable, so saving a subject whose InternalRef is null
		// fails.
		builder.Property(e => e.InternalRef)
			.IsRequired()
			.HasColumnName("InternalRef");
	}
}

/*
 * Maps SECRoleHistory for EF Core. The constructor gives HistoryMapping the name
 * "SECRole_History", and OnConfigureHistory maps the Title, Active, Primary and Mask columns
 * beyond what the base configures.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="SECRoleHistory"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class SECRoleHistoryMapping : HistoryMapping<SECRoleHistory>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="SECRoleHistoryMapping"/> instance.
    /// </summary>
	public SECRoleHistoryMapping()
		: base("SECRole_History")
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureHistory(EntityTypeBuilder<SECRoleHistory> builder)
	{
		// None of these columns calls IsRequired, unlike SECRoleMapping, so their nullability
		// follows EF Core's conventions for each property's type.
		builder.Property(e => e.Title)
			.HasColumnName("Title");

		builder.Property(e => e.Active)
			.HasColumnName("Active");

		builder.Property(e => e.Primary)
			.HasColumnName("Primary");

		builder.Property(e => e.Mask)
			.HasColumnName("Mask");
	}
}

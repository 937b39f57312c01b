/*
 * Maps RULActToExt for EF Core by giving VersionableMapping the name "RULActToExt" and Id as the
 * key. OnConfigureVersionable then adds RuleId and ExternalAddress.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULActToExt"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULActToExtMapping : VersionableMapping<RULActToExt>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULActToExtMapping"/> instance.
    /// </summary>
	public RULActToExtMapping()
		: base("RULActToExt", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<RULActToExt> builder)
	{
		builder.Property(e => e.RuleId)
			.IsRequired()
			.HasColumnName("RuleId");

		// Both columns here call IsRequired, so an entity saved with ExternalAddress null fails
		// instead of storing null.
		builder.Property(e => e.ExternalAddress)
			.IsRequired()
			.HasColumnName("ExternalAddress");
	}
}

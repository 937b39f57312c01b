/*
 * Maps RULEvtToWho for EF Core. The constructor hands VersionableMapping the name "RULEvtToWho"
 * and Id as the key, and OnConfigureVersionable configures RuleId and WhoId.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// <see cref="RULEvtToWho"/> mapping configuration.
/// </summary>
[StorageExport<IAttainStorageMapping>]
public class RULEvtToWhoMapping : VersionableMapping<RULEvtToWho>, IAttainStorageMapping
{
    /// <summary>
    /// Constructs a new <see cref="RULEvtToWhoMapping"/> instance.
    /// </summary>
	public RULEvtToWhoMapping()
		: base("RULEvtToWho", e => e.Id)
	{
	}


    /// <inheritdoc />
	protected override void OnConfigureVersionable(EntityTypeBuilder<RULEvtToWho> builder)
	{
		// Each column calls IsRequired, making it non-nullable, and HasColumnName keeps the
		// database names fixed if the properties are renamed.
		builder.Property(e => e.RuleId)
			.IsRequired()
			.HasColumnName("RuleId");

		builder.Property(e => e.WhoId)
			.IsRequired()
			.HasColumnName("WhoId");
	}
}

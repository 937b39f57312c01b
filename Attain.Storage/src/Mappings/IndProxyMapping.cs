/*
 * Maps IndProxy entities through VersionableMapping with the name "IndProxy" and the Id key.
 */
using System.Linq.Expressions;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class IndProxyMapping() : VersionableMapping<IndProxy>(
	"IndProxy",
	e => e.Id), IAttainStorageMapping
{
	/// <summary>
	/// The unique index over IndId and ProxyIndId admits each pair once: saving (5, 7) twice fails,
	/// while (5, 8) or (7, 5) are still allowed.
	/// </summary>
	protected override void OnConfigureVersionable(EntityTypeBuilder<IndProxy> builder)
	{
		// create index
		builder.HasIndex(e => new { e.IndId, e.ProxyIndId }).IsUnique().HasDatabaseName("IX_IndProxy");

		// set property
		builder.Property(e => e.Reports).IsRequired();

		// set property
		builder.Property(e => e.InheritIndId)
			.HasColumnName("InheritIndId");

		// WithMany() without an argument declares that many IndProxy rows may point at one
		// InheritInd, with no navigation back.
		builder.HasOne(e => e.InheritInd)
			.WithMany()
			.HasForeignKey(e => e.InheritIndId);
	}
}

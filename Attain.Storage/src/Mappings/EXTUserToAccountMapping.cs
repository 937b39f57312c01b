/*
 * Maps EXTUserToAccount entities through VersionableMapping with the name "EXTUserToAccount" and
 * the Id key.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class EXTUserToAccountMapping() : VersionableMapping<EXTUserToAccount>(
	"EXTUserToAccount",
	e => e.Id), IAttainStorageMapping
{
	protected override void OnConfigureVersionable(EntityTypeBuilder<EXTUserToAccount> builder)
	{
		Property(e => e.InternalId)
		.HasColumnName("InternalId")
			.IsRequired()
			.HasMaxLength(512);
		Property(e => e.AccountId)
		.HasColumnName("AccountId")
			.IsRequired();
		// HasFilter(null) removes any default filter the provider adds to a unique index, so
		// uniqueness applies across all rows.
		HasIndex(e => e.InternalId)
		.IsUnique()
		.HasFilter(null)
		.IsDescending(false)
		.HasDatabaseName("IX_InternalId");
		// With both unique indexes, if one row pairs InternalId "a" with AccountId 7, no other row
		// may use "a" or 7.
		HasIndex(e => e.AccountId)
		.IsUnique()
		.HasFilter(null)
		.IsDescending(false)
		.HasDatabaseName("IX_AccountId");
	}
}

/*
 * Maps EXTUserToAccountHistory through HistoryMapping under the name "EXTUserToAccount_History",
 * adding the InternalId and AccountId columns in OnConfigureHistory.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class EXTUserToAccountHistoryMapping() : HistoryMapping<EXTUserToAccountHistory>("EXTUserToAccount_History"), IAttainStorageMapping
{
	protected override void OnConfigureHistory(EntityTypeBuilder<EXTUserToAccountHistory> builder)
	{
		// Unlike the EXTUserToAccount mapping, this method sets no IsRequired, length limit or
		// unique index.
		Property(e => e.InternalId).HasColumnName("InternalId");
		Property(e => e.AccountId).HasColumnName("AccountId");
	}
}

using System.Diagnostics.CodeAnalysis;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AccountSettingHistoryMapping : HistoryMapping<AccountSettingHistory>, IAttainStorageMapping
{
    public AccountSettingHistoryMapping() : base("AccountSetting_History") { }
    protected override void OnConfigureHistory(EntityTypeBuilder<AccountSettingHistory> builder)
    {
        Property(e => e.AccountId).HasColumnName(nameof(AccountSettingHistory.AccountId));
        Property(e => e.InternalRef).HasColumnName(nameof(AccountSettingHistory.InternalRef));
        Property(e => e.Value).HasColumnName(nameof(AccountSettingHistory.Value));

    }
}

using System.Diagnostics.CodeAnalysis;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AccountDefaultSettingHistoryMapping : HistoryMapping<AccountDefaultSettingHistory>, IAttainStorageMapping
{
    public AccountDefaultSettingHistoryMapping() : base("AccountDefaultSetting_History") { }
    protected override void OnConfigureHistory(EntityTypeBuilder<AccountDefaultSettingHistory> builder)
    {
        Property(e => e.InternalRef).HasColumnName(nameof(AccountDefaultSettingHistory.InternalRef));
        Property(e => e.Title).HasColumnName(nameof(AccountDefaultSettingHistory.Title));
        Property(e => e.Category).HasColumnName(nameof(AccountDefaultSettingHistory.Category));
        Property(e => e.Value).HasColumnName(nameof(AccountDefaultSettingHistory.Value));
        Property(e => e.DataType).HasColumnName(nameof(AccountDefaultSettingHistory.DataType));
        Property(e => e.Order).HasColumnName(nameof(AccountDefaultSettingHistory.Order));

    }
}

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
public class AccountSettingMapping : VersionableMapping<AccountSetting>, IAttainStorageMapping
{
    public AccountSettingMapping() : base("AccountSetting", e => e.Id) { }
    protected override void OnConfigureVersionable(EntityTypeBuilder<AccountSetting> builder)
    {
        Property(e => e.AccountId).HasColumnName(nameof(AccountSetting.AccountId)).IsRequired(true);
        Property(e => e.InternalRef).HasColumnName(nameof(AccountSetting.InternalRef)).IsRequired(true);
        Property(e => e.Value).HasColumnName(nameof(AccountSetting.Value)).IsRequired(true);

    }
}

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
public class AccountDefaultSettingMapping : VersionableMapping<AccountDefaultSetting>, IAttainStorageMapping
{
    public AccountDefaultSettingMapping() : base("AccountDefaultSetting", e => e.Id) { }
    protected override void OnConfigureVersionable(EntityTypeBuilder<AccountDefaultSetting> builder)
    {
        Property(e => e.InternalRef).HasColumnName(nameof(AccountDefaultSetting.InternalRef)).IsRequired(true);
        Property(e => e.Title).HasColumnName(nameof(AccountDefaultSetting.Title)).IsRequired(true);
        Property(e => e.Category).HasColumnName(nameof(AccountDefaultSetting.Category)).IsRequired(true);
        Property(e => e.Value).HasColumnName(nameof(AccountDefaultSetting.Value)).IsRequired(true);
        Property(e => e.DataType).HasColumnName(nameof(AccountDefaultSetting.DataType)).IsRequired(true);
        Property(e => e.Order).HasColumnName(nameof(AccountDefaultSetting.Order)).IsRequired(true);

    }
}

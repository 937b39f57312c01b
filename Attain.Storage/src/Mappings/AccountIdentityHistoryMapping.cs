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
public class AccountIdentityHistoryMapping : HistoryMapping<AccountIdentityHistory>, IAttainStorageMapping
{
    public AccountIdentityHistoryMapping() : base("AccountIdentity_History") { }
    protected override void OnConfigureHistory(EntityTypeBuilder<AccountIdentityHistory> builder)
    {
        Property(e => e.AccountId).HasColumnName(nameof(AccountIdentityHistory.AccountId));
        Property(e => e.AuthenticatorId).HasColumnName(nameof(AccountIdentityHistory.AuthenticatorId));
        Property(e => e.Identity).HasColumnName(nameof(AccountIdentityHistory.Identity));
        Property(e => e.Active).HasColumnName(nameof(AccountIdentityHistory.Active));
        Property(e => e.Exclusive).HasColumnName(nameof(AccountIdentityHistory.Exclusive));

    }
}

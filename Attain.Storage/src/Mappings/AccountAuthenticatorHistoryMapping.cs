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
public class AccountAuthenticatorHistoryMapping : HistoryMapping<AccountAuthenticatorHistory>, IAttainStorageMapping
{
    public AccountAuthenticatorHistoryMapping() : base("AccountAuthenticator_History") { }
    protected override void OnConfigureHistory(EntityTypeBuilder<AccountAuthenticatorHistory> builder)
    {
        Property(e => e.Title).HasColumnName(nameof(AccountAuthenticatorHistory.Title));
        Property(e => e.Authentication).HasColumnName(nameof(AccountAuthenticatorHistory.Authentication));
        Property(e => e.SingleSignOn).HasColumnName(nameof(AccountAuthenticatorHistory.SingleSignOn));
        Property(e => e.Active).HasColumnName(nameof(AccountAuthenticatorHistory.Active));
        Property(e => e.Default).HasColumnName(nameof(AccountAuthenticatorHistory.Default));

    }
}

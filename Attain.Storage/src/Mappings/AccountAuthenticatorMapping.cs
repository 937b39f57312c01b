using System.Diagnostics.CodeAnalysis;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AccountAuthenticatorMapping : VersionableMapping<AccountAuthenticator>, IAttainStorageMapping
{
    public AccountAuthenticatorMapping() : base("AccountAuthenticator", e => e.Id) { }
    protected override void OnConfigureVersionable(EntityTypeBuilder<AccountAuthenticator> builder)
    {
        Property(e => e.Title).HasColumnName(nameof(AccountAuthenticator.Title)).IsRequired(true);
        Property(e => e.Authentication).HasColumnName(nameof(AccountAuthenticator.Authentication)).IsRequired(true);
        Property(e => e.SingleSignOn).HasColumnName(nameof(AccountAuthenticator.SingleSignOn)).IsRequired(true);
        Property(e => e.Active).HasColumnName(nameof(AccountAuthenticator.Active)).IsRequired(true);
        Property(e => e.Default).HasColumnName(nameof(AccountAuthenticator.Default)).IsRequired(true);

    }
}

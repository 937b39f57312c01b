using System.Diagnostics.CodeAnalysis;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AccountIdentityMapping : VersionableMapping<AccountIdentity>, IAttainStorageMapping
{
    public AccountIdentityMapping() : base("AccountIdentity", e => e.Id) { }
    protected override void OnConfigureVersionable(EntityTypeBuilder<AccountIdentity> builder)
    {
        Property(e => e.AccountId).HasColumnName(nameof(AccountIdentity.AccountId)).IsRequired(true);
        Property(e => e.AuthenticatorId).HasColumnName(nameof(AccountIdentity.AuthenticatorId)).IsRequired(true);
        Property(e => e.Identity).HasColumnName(nameof(AccountIdentity.Identity)).HasMaxLength(400).IsRequired(true);
        Property(e => e.Active).HasColumnName(nameof(AccountIdentity.Active)).HasDefaultValue(true).IsRequired(true);
        Property(e => e.Exclusive).HasColumnName(nameof(AccountIdentity.Exclusive)).IsRequired(true);

        HasIndex(e => new { e.Identity, e.AuthenticatorId }).IsUnique(true).HasDatabaseName("IX_AuthenticatorIdentityUnique");
    }
}

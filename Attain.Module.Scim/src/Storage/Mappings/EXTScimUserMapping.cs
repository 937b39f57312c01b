/*
 * Maps EXTScimUser through VersionableMapping and is exported as an IScimStorageMapping so the
 * SCIM storage picks it up. Identifier is limited to 68 characters and has a unique index, so two
 * users with the same Identifier cannot both be saved. Every other field is mapped to a column of
 * the same name.
 */
using Attain.Storage.Contract;
using Attain.Module.Scim.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim.Storage.Mappings
{
    [Export(typeof(IScimStorageMapping))]
    public class EXTScimUserMapping : VersionableMapping<EXTScimUser>, IScimStorageMapping
    {
        protected override void OnConfigureVersionable(EntityTypeBuilder<EXTScimUser> builder)
        {
           // The 68-character limit applies to the column that ProvisionAsync exports as
           // ASSOCIATE_ID.
           builder.Property(e => e.Identifier)
          .HasColumnName("Identifier")
          .HasMaxLength(68);
          // The database rejects a save that would repeat an existing Identifier; the index is
          // named IX_ResourceIdentifier.
          builder.HasIndex(e => e.Identifier)
          .IsUnique()
          .HasDatabaseName("IX_ResourceIdentifier");
          builder.Property(e => e.UserName).HasColumnName("UserName");
          builder.Property(e => e.Active).HasColumnName("Active");
          builder.Property(e => e.ExternalIdentifier).HasColumnName("ExternalIdentifier");
          builder.Property(e => e.DisplayName).HasColumnName("DisplayName");
          builder.Property(e => e.FormattedName).HasColumnName("FormattedName");
          builder.Property(e => e.FamilyName).HasColumnName("FamilyName");
          builder.Property(e => e.GivenName).HasColumnName("GivenName");
          builder.Property(e => e.NamePrefix).HasColumnName("NamePrefix");
          builder.Property(e => e.NameSuffix).HasColumnName("NameSuffix");
          builder.Property(e => e.ElectronicMailAddresses).HasColumnName("ElectronicMailAddresses");
          builder.Property(e => e.Department).HasColumnName("Department");
          builder.Property(e => e.Manager).HasColumnName("Manager");
        }
    }
}

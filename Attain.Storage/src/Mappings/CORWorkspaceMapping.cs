/*
 * Configures the live workspace entity with four required columns and a filtered unique index that
 * allows at most one production workspace.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORWorkspaceMapping : VersionableMapping<CORWorkspace>, IAttainStorageMapping
    {
        public CORWorkspaceMapping()
        {
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORWorkspace> builder)
        {

            builder.Property(e => e.Title)
                .HasColumnName("Title")
                .IsRequired();

            builder.Property(e => e.Active)
                .HasColumnName("Active")
                .IsRequired();

            builder.Property(e => e.Production)
                .HasColumnName("Production")
                .IsRequired();

            builder.Property(e => e.Type)
                .HasColumnName("Type")
                .IsRequired();

            // The filter text is built with nameof, giving "Production = 1", so only rows with
            // Production true enter the index; for example, three non-production workspaces are
            // fine, but marking a second workspace as production fails the unique check.
            builder.HasIndex(e => e.Production)
                .HasDatabaseName("UIX_CORWorkspace_Production")
                .IsUnique()
                .HasFilter($"{nameof(CORWorkspace.Production)} = 1");
        }
    }
}

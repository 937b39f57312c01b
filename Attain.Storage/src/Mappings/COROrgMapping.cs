/*
 * Configures the live organisation entity through the versionable hook, mapping Title as a
 * required, non-nullable column, while the matching COROrg_History mapping leaves Title without
 * the required flag.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class COROrgMapping : VersionableMapping<COROrg>, IAttainStorageMapping
    {
        public COROrgMapping()
        {
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<COROrg> builder)
        {

            builder.Property(e => e.Title)
                .HasColumnName("Title")
                .IsRequired();
        }
    }
}

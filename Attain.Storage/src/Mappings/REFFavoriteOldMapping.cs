/*
 * Configures the older favorite table. The base gets a name and the Id key selector. The override
 * makes every column required except Label, caps InternalRef at 60 characters and enforces its
 * uniqueness with an index.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class REFFavoriteOldMapping : VersionableMapping<REFFavoriteOld>, IAttainStorageMapping
    {
        public REFFavoriteOldMapping() : base("REFFavorite_Old", e => e.Id)
        {
        }
        protected override void OnConfigureVersionable(EntityTypeBuilder<REFFavoriteOld> builder)
        {
            Property(e => e.Active).HasColumnName("Active").IsRequired();
            Property(e => e.BuiltIn).HasColumnName("BuiltIn").IsRequired();
            Property(e => e.Section).HasColumnName("Section").IsRequired();
            Property(e => e.Default).HasColumnName("Default").IsRequired();
            Property(e => e.InternalRef).HasColumnName("InternalRef")
                .IsRequired()
                .HasMaxLength(60);
            Property(e => e.Order).HasColumnName("Order").IsRequired();
            Property(e => e.Title).HasColumnName("Title")
                .IsRequired();
            // IsRequired(false) makes Label the one nullable column in this mapping, so an old
            // favorite may be saved with no label.
            Property(e => e.Label).HasColumnName("Label")
                .IsRequired(false);                
            Property(e => e.LinkActive).HasColumnName("LinkActive").IsRequired();
            Property(e => e.LinkDefault).HasColumnName("LinkDefault").IsRequired();
            // This index has the same database name as the one in REFFavoriteMapping. It is
            // defined on this entity's own table and rejects a duplicate InternalRef within that
            // table.
            HasIndex(e => e.InternalRef).IsUnique().HasDatabaseName("IX_FavInternalId");
        }
    }
}

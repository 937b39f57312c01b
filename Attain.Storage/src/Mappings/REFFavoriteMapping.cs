/*
 * Configures the favorite entity. A name and the Id key selector go to the versionable base. The
 * override then makes every column required, caps InternalRef at 60 characters and adds a unique
 * index on it.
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
    public class REFFavoriteMapping : VersionableMapping<REFFavorite>, IAttainStorageMapping
    {
        public REFFavoriteMapping() : base("REFFavorite", e => e.Id)
        { 
        }
        protected override void OnConfigureVersionable(EntityTypeBuilder<REFFavorite> builder)
        {
            Property(e => e.Active).HasColumnName("Active").IsRequired();
            Property(e => e.Category).HasColumnName("Category").IsRequired();
            Property(e => e.Default).HasColumnName("Default").IsRequired();
            // InternalRef is capped at 60 characters, the same cap REFFavoriteOldMapping sets.
            Property(e => e.InternalRef).HasColumnName("InternalRef")
                .IsRequired()
                .HasMaxLength(60);
            // Order and Default are SQL keywords; EF Core quotes column names when it builds SQL,
            // so these names need no escaping.
            Property(e => e.Order).HasColumnName("Order").IsRequired();         
            Property(e => e.Title).HasColumnName("Title")
                .IsRequired();
            Property(e => e.LinkActive).HasColumnName("LinkActive").IsRequired();
            Property(e => e.LinkDefault).HasColumnName("LinkDefault").IsRequired();
            // With the unique index, saving a second favorite whose InternalRef matches an
            // existing row fails at the database; for example, two rows both holding "home" cannot
            // coexist.
            HasIndex(e => e.InternalRef).IsUnique().HasDatabaseName("IX_FavInternalId");
        }
    }
}

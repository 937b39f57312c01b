/*
 * Maps the favorite history entity's columns to explicit names, mirroring the favorite table's
 * column set. The class is exported under IAttainStorageMapping and passes a name to its base
 * mapping. Each column is declared in the OnConfigureHistory override through the inherited
 * Property helper.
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
    public class REFFavoriteHistoryMapping : HistoryMapping<REFFavoriteHistory>, IAttainStorageMapping
    {
        public REFFavoriteHistoryMapping() : base("REFFavorite_History") 
        { 
        }
        protected override void OnConfigureHistory(EntityTypeBuilder<REFFavoriteHistory> builder)
        {
            // No IsRequired or HasMaxLength calls appear here, so these columns keep EF Core's
            // conventional nullability and length rather than the NOT NULL and 60-character rules
            // the favorite mapping sets.
            Property(e => e.Active).HasColumnName("Active");
            Property(e => e.Category).HasColumnName("Category");
            Property(e => e.Default).HasColumnName("Default");
            Property(e => e.InternalRef).HasColumnName("InternalRef");
            Property(e => e.Order).HasColumnName("Order");
            Property(e => e.Title).HasColumnName("Title"); 
            Property(e => e.LinkActive).HasColumnName("LinkActive");
            Property(e => e.LinkDefault).HasColumnName("LinkDefault");
        }
    }
}

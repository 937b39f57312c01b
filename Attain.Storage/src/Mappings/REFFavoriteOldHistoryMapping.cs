/*
 * Maps the columns of the older favorite history entity, which carries BuiltIn, Section and Label
 * on top of the fields the newer favorite history maps. Like the other history mappings, it only
 * names columns and sets no requiredness, length or index. It is exported under
 * IAttainStorageMapping.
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
    public class REFFavoriteOldHistoryMapping : HistoryMapping<REFFavoriteOldHistory>, IAttainStorageMapping
    {
        public REFFavoriteOldHistoryMapping() : base("REFFavorite_History_Old") 
        { 
        }
        protected override void OnConfigureHistory(EntityTypeBuilder<REFFavoriteOldHistory> builder)
        {
            Property(e => e.Active).HasColumnName("Active");
            Property(e => e.BuiltIn).HasColumnName("BuiltIn");
            Property(e => e.Section).HasColumnName("Section");
            Property(e => e.Default).HasColumnName("Default");
            Property(e => e.InternalRef).HasColumnName("InternalRef");
            Property(e => e.Order).HasColumnName("Order");
            Property(e => e.Title).HasColumnName("Title"); 
            // The old favorite mapping marks Label optional, and nothing here tightens that for
            // history rows.
            Property(e => e.Label).HasColumnName("Label");
            Property(e => e.LinkActive).HasColumnName("LinkActive");
            Property(e => e.LinkDefault).HasColumnName("LinkDefault");
        }
    }
}

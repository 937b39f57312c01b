/*
 * Names the feature history entity's three columns, Title, InternalRef and Order, matching those
 * of the feature table. It adds no requiredness or index rules, and the class is exported under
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
    public class REFFeatureHistoryMapping : HistoryMapping<REFFeatureHistory>, IAttainStorageMapping
    {
        public REFFeatureHistoryMapping() : base("REFFeature_History") 
        { 
        }
        protected override void OnConfigureHistory(EntityTypeBuilder<REFFeatureHistory> builder)
        {
            Property(e => e.Title).HasColumnName("Title");
            Property(e => e.InternalRef).HasColumnName("InternalRef");           
            // Order is a SQL keyword; EF Core quotes column names in generated SQL, so this name
            // needs no escaping.
            Property(e => e.Order).HasColumnName("Order");
        }
    }
}

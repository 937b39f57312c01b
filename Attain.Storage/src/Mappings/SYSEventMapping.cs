/*
 * Maps SYSEvent as a plain EntityMapping built from the name and the Id selector, requiring
 * EventData and TriggeredAt while leaving TriggeredBy to its property type.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for system events that occurred (IDs are linked)
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSEventMapping : EntityMapping<SYSEvent>, IAttainStorageMapping
    {
        public SYSEventMapping() : base("SYSEvent", e => e.Id) { }

        protected override void OnConfigure(EntityTypeBuilder<SYSEvent> builder)
        {
            builder.Property(e => e.EventData).HasColumnName(nameof(SYSEvent.EventData)).IsRequired();
            builder.Property(e => e.TriggeredAt).HasColumnName(nameof(SYSEvent.TriggeredAt)).IsRequired();
            // TriggeredBy has no IsRequired call, so EF Core takes its nullability from the
            // property's type.
            builder.Property(e => e.TriggeredBy).HasColumnName(nameof(SYSEvent.TriggeredBy));
        }
    }
}

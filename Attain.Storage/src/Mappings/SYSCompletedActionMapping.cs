/*
 * Maps SYSCompletedAction as a plain EntityMapping rather than a versionable one, requiring
 * RuleId, ActionId, ActData and CompletedAt and leaving Output, IndId and AccId to follow their
 * property types.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for actions to be performed when an event occurs
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSCompletedActionMapping : EntityMapping<SYSCompletedAction>, IAttainStorageMapping
    {
        public SYSCompletedActionMapping() : base("SYSCompletedAction", e => e.Id) { }

        protected override void OnConfigure(EntityTypeBuilder<SYSCompletedAction> builder)
        {
            // RuleId and ActionId are stored as required plain columns; this mapping declares no
            // relationship or index for them, so no foreign key checks their values here.
            builder.Property(e => e.RuleId).HasColumnName(nameof(SYSCompletedAction.RuleId)).IsRequired();
            builder.Property(e => e.ActionId).HasColumnName(nameof(SYSCompletedAction.ActionId)).IsRequired();
            builder.Property(e => e.ActData).HasColumnName(nameof(SYSCompletedAction.ActData)).IsRequired();
            // Output, IndId and AccId have no IsRequired call, so EF Core decides their
            // nullability from the CLR property types.
            builder.Property(e => e.Output).HasColumnName(nameof(SYSCompletedAction.Output));
            builder.Property(e => e.CompletedAt).HasColumnName(nameof(SYSCompletedAction.CompletedAt)).IsRequired();
            builder.Property(e => e.IndId).HasColumnName(nameof(SYSCompletedAction.IndId));
            builder.Property(e => e.AccId).HasColumnName(nameof(SYSCompletedAction.AccId));
        }
    }
}

/*
 * Maps SOUStateTransitionLog history snapshots to the SOUStateTransitionLog_History table through
 * the SharedHistoryMapping base, and exports the mapping as an ISourcesStorageMapping. Every
 * column except Id is optional, so a snapshot can store nulls for fields that the live log table
 * marks as required, such as SourceId, ActorId and TransitionedAt. Length limits and column types
 * match the live mapping. No relationships or indexes are declared.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class SOUStateTransitionLogHistoryMapping : SharedHistoryMapping<SOUStateTransitionLogHistory, int>, ISourcesStorageMapping {

    public SOUStateTransitionLogHistoryMapping() : base("SOUStateTransitionLog_History") { }


    protected override void OnConfigure(EntityTypeBuilder<SOUStateTransitionLogHistory> builder) {
        base.OnConfigure(builder);

        builder
            .Property(e => e.Id)
            .HasColumnName("Id")
            .IsRequired();

        builder
            .Property(e => e.SourceId)
            .HasColumnName("SourceId")
            .IsRequired(false);

        builder
            .Property(e => e.PreviousStatusId)
            .HasColumnName("PreviousStatusId")
            .IsRequired(false);

        builder
            .Property(e => e.NewStatusId)
            .HasColumnName("NewStatusId")
            .IsRequired(false);

        builder
            .Property(e => e.TransitionType)
            .HasMaxLength(50)
            .HasColumnName("TransitionType")
            .IsRequired(false);

        builder
            .Property(e => e.ActorId)
            .HasColumnName("ActorId")
            .IsRequired(false);

        // datetime2 matches the column type of the live table, so copied timestamps keep the same
        // range and precision.
        builder
            .Property(e => e.TransitionedAt)
            .HasColumnName("TransitionedAt")
            .HasColumnType("datetime2")
            .IsRequired(false);

        builder
            .Property(e => e.Reason)
            .HasMaxLength(500)
            .HasColumnName("Reason")
            .IsRequired(false);

        // nvarchar(max) has no length cap, so a validation result of any size fits, as in the live
        // table.
        builder
            .Property(e => e.ValidationResultJson)
            .HasColumnType("nvarchar(max)")
            .HasColumnName("ValidationResultJson")
            .IsRequired(false);
    }
}

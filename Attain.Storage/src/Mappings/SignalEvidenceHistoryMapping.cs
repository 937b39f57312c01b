/*
 * Maps SignalEvidenceHistory onto SignalEvidence_History with the same column names and RefTable
 * length as SignalEvidenceMapping, but with no required flags, no Type relationship and none of
 * its three indexes.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// History version: SignalEvidence - Entity mapping configuration for Evidence records supporting Signals
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SignalEvidenceHistoryMapping() : HistoryMapping<SignalEvidenceHistory>("SignalEvidence_History"), IAttainStorageMapping
    {
        protected override void OnConfigureHistory(EntityTypeBuilder<SignalEvidenceHistory> builder)
        {
            builder.Property(e => e.SignalId).HasColumnName(nameof(SignalEvidenceHistory.SignalId));
            builder.Property(e => e.TypeId).HasColumnName(nameof(SignalEvidenceHistory.TypeId));
            // The 100 limit matches the live table, so any RefTable value accepted there also fits
            // here.
            builder.Property(e => e.RefTable).HasColumnName(nameof(SignalEvidenceHistory.RefTable)).HasMaxLength(100);
            builder.Property(e => e.RefId).HasColumnName(nameof(SignalEvidenceHistory.RefId));
            builder.Property(e => e.Reason).HasColumnName(nameof(SignalEvidenceHistory.Reason));
        }
    }
}

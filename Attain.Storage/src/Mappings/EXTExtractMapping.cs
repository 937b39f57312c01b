/*
 * Maps the extract entity to the "EXTExtract" table keyed on Id through the plain entity base and
 * its OnConfigure hook rather than a versionable one. All nine properties are marked required, so
 * every mapped column is non-nullable and saving an extract with a null Uri, Content or Source is
 * rejected.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class EXTExtractMapping : EntityMapping<EXTExtract>, IAttainStorageMapping
    {
        public EXTExtractMapping() : base(
            "EXTExtract",
            e => e.Id)
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<EXTExtract> builder)
        {
            // Explicit column names keep the table schema fixed even if these properties are
            // renamed.
            builder.Property(e => e.Uri)
                .HasColumnName("Uri")
                .IsRequired();

            builder.Property(e => e.Size)
                .HasColumnName("Size")
                .IsRequired();

            builder.Property(e => e.Content)
                .HasColumnName("Content")
                .IsRequired();

            builder.Property(e => e.Source)
                .HasColumnName("Source")
                .IsRequired();

            builder.Property(e => e.TotalRecords)
                .HasColumnName("TotalRecords")
                .IsRequired();

            builder.Property(e => e.RecordErrors)
                .HasColumnName("RecordErrors")
                .IsRequired();

            builder.Property(e => e.ValidationErrors)
                .HasColumnName("ValidationErrors")
                .IsRequired();

            builder.Property(e => e.TotalTime)
                .HasColumnName("TotalTime")
                .IsRequired();

            builder.Property(e => e.Time)
                .HasColumnName("Time")
                .IsRequired();
        }
    }
}

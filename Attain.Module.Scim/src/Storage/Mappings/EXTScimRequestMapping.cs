/*
 * Maps EXTScimRequest entities onto the EXTScimRequest table and marks every recorded column as
 * required. The mapping is exported as an IScimStorageMapping, next to the log mapping that points
 * to it.
 */
using Attain.Module.Scim.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim.Storage.Mappings
{
    /// <summary>
    /// The SCIM requests as ScimProvisioningService records them (table EXTScimRequest, read by the SCIM log admin).
    /// </summary>
    [Export(typeof(IScimStorageMapping))]
    public class EXTScimRequestMapping : EntityMapping<EXTScimRequest>, IScimStorageMapping
    {
        /// <summary>
        /// The base class receives the table name and Id as the key.
        /// </summary>
        public EXTScimRequestMapping() : base(
            "EXTScimRequest",
            e => e.Id)
        {
        }

        /// <summary>
        /// Only column names and the required flag are set here. Column types come from the
        /// property types, which the migration shows as float for Size and TotalTime and datetime2
        /// for Time.
        /// </summary>
        protected override void OnConfigure(EntityTypeBuilder<EXTScimRequest> builder)
        {
            // All nine properties are required, which matches the nine non-nullable columns in the
            // migration's EXTScimRequest table, so a request row cannot be saved with any of them
            // missing.
            builder.Property(e => e.Uri).HasColumnName("Uri").IsRequired();
            builder.Property(e => e.Size).HasColumnName("Size").IsRequired();
            builder.Property(e => e.Content).HasColumnName("Content").IsRequired();
            builder.Property(e => e.Source).HasColumnName("Source").IsRequired();
            builder.Property(e => e.TotalRecords).HasColumnName("TotalRecords").IsRequired();
            builder.Property(e => e.RecordErrors).HasColumnName("RecordErrors").IsRequired();
            builder.Property(e => e.ValidationErrors).HasColumnName("ValidationErrors").IsRequired();
            builder.Property(e => e.TotalTime).HasColumnName("TotalTime").IsRequired();
            builder.Property(e => e.Time).HasColumnName("Time").IsRequired();
        }
    }
}

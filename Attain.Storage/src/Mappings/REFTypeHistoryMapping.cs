/*
 * Maps REFTypeHistory to REFType_History. It names a column for each of the fourteen properties
 * that REFTypeMapping also maps, using the same column names.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTypeHistoryMapping : HistoryMapping<REFTypeHistory>, IAttainStorageMapping
{
    public REFTypeHistoryMapping() : base("REFType_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<REFTypeHistory> builder)
    {
        // No fixed length, limit or required flag is set here, so InternalRef is not held to the
        // three-character width used for REFType. Every column takes its nullability from its
        // property type.
        Property(e => e.InternalRef).HasColumnName("InternalRef");
        Property(e => e.Title).HasColumnName("Title");
        Property(e => e.BuiltIn).HasColumnName("BuiltIn");
        Property(e => e.Active).HasColumnName("Active");
        Property(e => e.Default).HasColumnName("Default");
        // Order and Default are SQL keywords, but these column names still work because EF Core
        // delimits identifiers in the SQL it generates.
        Property(e => e.Order).HasColumnName("Order");
        Property(e => e.DeliverableOption).HasColumnName("DeliverableOption");
        Property(e => e.IndicatorOption).HasColumnName("IndicatorOption");
        Property(e => e.TargetOption).HasColumnName("TargetOption");
        // SubjectId and AutoLinkTypeId stay plain columns, since this mapping configures no
        // relationship for them.
        Property(e => e.SubjectId).HasColumnName("SubjectId");
        Property(e => e.ClearDates).HasColumnName("ClearDates");
        Property(e => e.AutoClearDates).HasColumnName("AutoClearDates");
        Property(e => e.AutoLinkTypeId).HasColumnName("AutoLinkTypeId");
        Property(e => e.IndLinkRequired).HasColumnName("IndLinkRequired");
    }
}

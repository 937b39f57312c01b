/*
 * Maps REFType to the REFType table keyed by Id. All fourteen mapped properties are required, and
 * InternalRef is a unique code three characters wide.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTypeMapping : VersionableMapping<REFType>, IAttainStorageMapping
{
    public REFTypeMapping() : base("REFType", e => e.Id) { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFType> builder)
    {
        // IsFixedLength together with HasMaxLength(3) asks for a fixed-width three-character
        // column. On providers with fixed-width types, such as SQL Server's nchar, a longer code
        // fails on save and a shorter one is padded: AB is read back as AB followed by a space.
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef")
            .IsFixedLength().HasMaxLength(3).IsRequired();

        builder.Property(e => e.Title).HasColumnName("Title").IsRequired();
        builder.Property(e => e.BuiltIn).HasColumnName("BuiltIn").IsRequired();
        builder.Property(e => e.Active).HasColumnName("Active").IsRequired();
        builder.Property(e => e.Default).HasColumnName("Default").IsRequired();
        // Order is a SQL keyword, and the explicit name still works because EF Core delimits
        // identifiers.
        builder.Property(e => e.Order).HasColumnName("Order").IsRequired();
        builder.Property(e => e.DeliverableOption).HasColumnName("DeliverableOption").IsRequired();
        builder.Property(e => e.IndicatorOption).HasColumnName("IndicatorOption").IsRequired();
        // SubjectId and AutoLinkTypeId are required values, but no relationship is declared here,
        // so this mapping adds no foreign key for them.
        builder.Property(e => e.SubjectId).HasColumnName("SubjectId").IsRequired();
        builder.Property(e => e.TargetOption).HasColumnName("TargetOption").IsRequired();
        builder.Property(e => e.ClearDates).HasColumnName("ClearDates").IsRequired();
        builder.Property(e => e.AutoClearDates).HasColumnName("AutoClearDates").IsRequired();
        builder.Property(e => e.AutoLinkTypeId).HasColumnName("AutoLinkTypeId").IsRequired();
        builder.Property(e => e.IndLinkRequired).HasColumnName("IndLinkRequired").IsRequired();

        // The unique index stops two types from sharing an InternalRef.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_TypInternalId")
            .IsUnique();
    }
}

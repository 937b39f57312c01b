/*
 * Maps REFTemplateHistory for the history base mapping with DbItems.REFTemplate_History, adding
 * Header, Content and InternalRef columns.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTemplateHistoryMapping : HistoryMapping<REFTemplateHistory>, IAttainStorageMapping
{
    public REFTemplateHistoryMapping() : base(DbItems.REFTemplate_History) { }

    /// <summary>
    /// Each column is named after its property and has no IsRequired or length setting, so its
    /// nullability and size follow EF Core conventions for the property type.
    /// </summary>
    protected override void OnConfigureHistory(EntityTypeBuilder<REFTemplateHistory> builder)
    {
        builder.Property(e => e.Header).HasColumnName(nameof(REFTemplateHistory.Header));
        builder.Property(e => e.Content).HasColumnName(nameof(REFTemplateHistory.Content));
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFTemplateHistory.InternalRef));
    }
}

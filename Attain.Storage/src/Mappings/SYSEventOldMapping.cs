/*
 * Maps SYSEventOld through VersionableMapping's parameterless constructor, requiring TypeRef,
 * StatusRef and ErrorCode, capping Sender and Receipient at 256 characters, marking the other
 * columns optional and linking TemplateId to the Template navigation.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for SYSEventOld records
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSEventOldMapping : VersionableMapping<SYSEventOld>, IAttainStorageMapping
    {
        protected override void OnConfigureVersionable(EntityTypeBuilder<SYSEventOld> builder)
        {
            // IsRequired(false) marks the column nullable explicitly; EF Core throws while
            // building the model if the property is a non-nullable value type.
            builder.Property(e => e.CorrelId)
                .IsRequired(false);

            builder.Property(e => e.TypeRef)
                .IsRequired();

            builder.Property(e => e.StatusRef)
                .IsRequired();

            builder.Property(e => e.ErrorCode)
                .IsRequired();

            // HasMaxLength(256) sizes the column, a string becoming nvarchar(256) on SQL Server,
            // and a longer value fails at insert.
            builder.Property(e => e.Sender)
                .HasMaxLength(256)
                .IsRequired(false);

            builder.Property(e => e.Receipient)
                .HasMaxLength(256)
                .IsRequired(false);

            builder.Property(e => e.AccountId)
                .IsRequired(false);

            builder.Property(e => e.Data)
                .IsRequired(false);

            builder.Property(e => e.TemplateId)
                .IsRequired(false);

            builder.Property(e => e.SentMessage)
                .IsRequired(false);

            // Each row may point to one Template, with no collection declared on Template; because
            // TemplateId is optional, rows without a template are allowed and EF Core's default
            // delete behaviour for an optional relationship applies.
            builder.HasOne(e => e.Template)
                .WithMany()
                .HasForeignKey(e => e.TemplateId);
        }
    }
}

/*
 * Maps live help articles to the CORHelp table with Id as key. It marks the text and order columns
 * required and wires the parent–child relation between articles.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class CORHelpMapping : SharedVersionableMapping<CORHelp>, IHelpStorageMapping
{
    public CORHelpMapping() : base("CORHelp", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<CORHelp> builder)
    {
        base.OnConfigure(builder);
        
        // Title and Slug are required and capped at 256, the same limit the history table uses.
        builder.Property(e => e.Title).HasColumnName(nameof(CORHelp.Title)).HasMaxLength(256).IsRequired();
        builder.Property(e => e.Slug).HasColumnName(nameof(CORHelp.Slug)).HasMaxLength(256).IsRequired();
        builder.Property(e => e.Content).HasColumnName(nameof(CORHelp.Content)).IsRequired();
        builder.Property(e => e.Order).HasColumnName(nameof(CORHelp.Order)).IsRequired();

        // The self-reference uses the nullable ParentArticleId, so root articles have no parent;
        // the category and version keys come from attributes on the entity instead.
        builder.HasMany(e => e.SubArticles).WithOne(x => x.ParentArticle)
            .HasForeignKey(x => x.ParentArticleId);
    }
}

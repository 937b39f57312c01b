/*
 * Configures how Entity Framework Core stores CORHelpToTag rows, exposed as an
 * IHelpStorageMapping; it hands the base mapping a name and Id selector, then adds a unique index.
 */
using Attain.Module.Help.Storage;
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IHelpStorageMapping))]
    public class CORHelpToTagMapping : SharedVersionableMapping<CORHelpToTag>, IHelpStorageMapping
    {
        public CORHelpToTagMapping() : base("CORHelpToTag", i => i.Id)
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<CORHelpToTag> builder)
        {
            // Base configuration runs first, before the index is added.
            base.OnConfigure(builder);

            // Unique over the HelpId and TagId pair, so the database rejects a second link between
            // the same help and tag.
            builder.HasIndex(e => new
            {
                e.HelpId,
                e.TagId
            }, "IX_HelpToTagLink")
                .IsUnique();
        }
    }
}

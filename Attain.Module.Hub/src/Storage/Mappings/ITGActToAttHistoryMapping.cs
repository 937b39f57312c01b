/*
 * Storage mapping, exported under IHubStorageMapping, that maps the link history entity through
 * the link-history base to the "ITGActToAtt_History" table and makes both link id columns
 * required.
 */
using System.Linq.Expressions;
using Attain.Module.Hub.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Hub.Storage.Mappings
{
    [StorageExport(typeof(IHubStorageMapping))]
    public class ITGActToAttHistoryMapping : LinkHistoryMapping<ITGActToAttHistory>, IHubStorageMapping
    {
        public ITGActToAttHistoryMapping() : base("ITGActToAtt_History") { }

        protected override void OnConfigureLinkHistory(EntityTypeBuilder<ITGActToAttHistory> builder)
        {
            builder.Property(e => e.ActionId).IsRequired();
            builder.Property(e => e.AttachmentId).IsRequired();
        }
    }
}

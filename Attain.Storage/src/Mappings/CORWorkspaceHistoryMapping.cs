/*
 * Maps the workspace history entity to "CORWorkspace_History" with Title, Active, Production and
 * Type, none marked required. The live table's filtered unique index on Production is absent here,
 * so any number of history rows may have Production set.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORWorkspaceHistoryMapping : HistoryMapping<CORWorkspaceHistory>, IAttainStorageMapping
    {
        public CORWorkspaceHistoryMapping() : base("CORWorkspace_History")
        {
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<CORWorkspaceHistory> builder)
        {

            builder.Property(e => e.Title)
                .HasColumnName("Title");

            builder.Property(e => e.Active)
                .HasColumnName("Active");

            builder.Property(e => e.Production)
                .HasColumnName("Production");

            builder.Property(e => e.Type)
                .HasColumnName("Type");
        }
    }
}

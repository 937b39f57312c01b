/*
 * Maps the organisation history entity to "COROrg_History", adding only a Title column in the
 * history hook; Title is not marked required, so its nullability follows the property type.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class COROrgHistoryMapping : HistoryMapping<COROrgHistory>, IAttainStorageMapping
    {
        public COROrgHistoryMapping() : base("COROrg_History")
        {
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<COROrgHistory> builder)
        {

            builder.Property(e => e.Title)
                .HasColumnName("Title");
        }
    }
}

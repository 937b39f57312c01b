/*
 * Maps GAIChatDeployment through the shared versionable base, keyed on Id. Host, Name and APIKey
 * are optional text columns with bounded length, while Active, Preview and Type are required.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatDeploymentMapping : SharedVersionableMapping<GAIChatDeployment, int>, IAIStorageMapping
    {
        public GAIChatDeploymentMapping() : base("GAIChatDeployment", e => e.Id)
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatDeployment> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.Host).HasColumnName("Host").HasMaxLength(512).IsRequired(false);
            builder.Property(e => e.Name).HasColumnName("Name").HasMaxLength(256).IsRequired(false);
            // The key is stored as an ordinary column of up to 512 characters, and this mapping
            // applies no value conversion to it.
            builder.Property(e => e.APIKey).HasColumnName("APIKey").HasMaxLength(512).IsRequired(false);
            builder.Property(e => e.Active).HasColumnName("Active").IsRequired();
            builder.Property(e => e.Preview).HasColumnName("Preview").IsRequired();
            builder.Property(e => e.Type).HasColumnName("Type").IsRequired();
        }
    }
}

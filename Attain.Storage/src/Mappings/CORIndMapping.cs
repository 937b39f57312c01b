/*
 * Configures the current CORInd entity on top of VersionableMapping. The name fields map to
 * columns of the same name, with FirstName and LastName required. Each individual is the principal
 * of the IndToDepartment collection. The constructor passes no arguments, so naming is left to the
 * base's parameterless constructor.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORIndMapping
        : VersionableMapping<CORInd>, IAttainStorageMapping
    {
        
        public CORIndMapping() : base()
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORInd> builder)
        {
            // IsRequired marks FirstName as required, so the model treats its column as
            // non-nullable. LastName below follows the same rule.
            builder.Property(e => e.FirstName)
                .HasColumnName(nameof(CORInd.FirstName))
                .IsRequired();

            builder.Property(e => e.MiddleName)
                .HasColumnName(nameof(CORInd.MiddleName));

            builder.Property(e => e.LastName)
                .HasColumnName(nameof(CORInd.LastName))
                .IsRequired();

            builder.Property(e => e.PreferredName)
                .HasColumnName(nameof(CORInd.PreferredName));

            builder.Property(e => e.Prefix)
                .HasColumnName(nameof(CORInd.Prefix));

            builder.Property(e => e.Suffix)
                .HasColumnName(nameof(CORInd.Suffix));


            // This is a one-to-many relationship. Each CORIndToDepartment row points back through
            // Ind, with IndId as the foreign key, and IsRequired means a department link can't
            // exist without its individual.
            builder.HasMany(e => e.IndToDepartment)
              .WithOne(x => x.Ind)
              .HasForeignKey(x => x.IndId)
              .IsRequired();
        }

    }
}

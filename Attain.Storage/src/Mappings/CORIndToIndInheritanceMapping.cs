/*
 * Maps CORIndToIndInheritance with the plain EntityMapping base rather than a versioned or history
 * base, passing the name CORIndToInd_Inheritance and a selector for Id. The override maps Ind1Id,
 * Ind2Id, Direction, Degree and Path to same-named columns, with no required flags and no index.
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
    public class CORIndToIndInheritanceMapping
        : EntityMapping<CORIndToIndInheritance>, IAttainStorageMapping
    {
        
        public CORIndToIndInheritanceMapping() : base("CORIndToInd_Inheritance", x => x.Id)
        {
            
        }

        /// <summary>
        /// Because the base is EntityMapping, this overrides OnConfigure rather than
        /// OnConfigureVersionable or OnConfigureHistory.
        /// </summary>
        protected override void OnConfigure(EntityTypeBuilder<CORIndToIndInheritance> builder)
        {
            builder.Property(e => e.Ind1Id)
                .HasColumnName(nameof(CORIndToIndInheritance.Ind1Id));

            builder.Property(e => e.Ind2Id)
                .HasColumnName(nameof(CORIndToIndInheritance.Ind2Id));

            builder.Property(e => e.Direction)
                .HasColumnName(nameof(CORIndToIndInheritance.Direction));

            builder.Property(e => e.Degree)
                .HasColumnName(nameof(CORIndToIndInheritance.Degree));

            builder.Property(e => e.Path)
                .HasColumnName(nameof(CORIndToIndInheritance.Path));
        }

    }
}

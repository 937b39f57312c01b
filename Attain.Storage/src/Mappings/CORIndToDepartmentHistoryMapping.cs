/*
 * Maps CORIndToDepartmentHistory through HistoryMapping, handing the base the name
 * CORIndToDepartment_History. The override gives DepartmentId, IndId, RoleId and LinkTypeId
 * columns named after their properties. It is exported under IAttainStorageMapping like the other
 * mappings.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Mappings
{
    [Export(typeof(IAttainStorageMapping))]
    public class CORIndToDepartmentHistoryMapping
        : HistoryMapping<CORIndToDepartmentHistory>, IAttainStorageMapping
    {
        
        
        public CORIndToDepartmentHistoryMapping() : base("CORIndToDepartment_History")
        { 
            
        }

        protected override void OnConfigureHistory(EntityTypeBuilder<CORIndToDepartmentHistory> builder)
        {
            // History columns carry no IsRequired here, while the live CORIndToDepartmentMapping
            // requires all four.
            builder.Property(e => e.DepartmentId)
                .HasColumnName(nameof(CORIndToDepartmentHistory.DepartmentId));

            builder.Property(e => e.IndId)
                .HasColumnName(nameof(CORIndToDepartmentHistory.IndId));

            builder.Property(e => e.RoleId)
                .HasColumnName(nameof(CORIndToDepartmentHistory.RoleId));

            builder.Property(e => e.LinkTypeId)
                .HasColumnName(nameof(CORIndToDepartmentHistory.LinkTypeId));
        }

    }
}

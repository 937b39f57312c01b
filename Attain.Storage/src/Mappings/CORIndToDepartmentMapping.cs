/*
 * Configures the live individual-to-department link. The base gets the name CORIndToDepartment and
 * a selector for Id, and all four ids are required. This entity is the dependent side of the
 * IndToDepartment collection configured in CORIndMapping, where IndId is the foreign key.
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
    public class CORIndToDepartmentMapping
        : VersionableMapping<CORIndToDepartment>, IAttainStorageMapping
    {
        
        public CORIndToDepartmentMapping() : base("CORIndToDepartment", e => e.Id)
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORIndToDepartment> builder)
        {
            builder.Property(e => e.DepartmentId)
                .HasColumnName(nameof(CORIndToDepartment.DepartmentId))
                .IsRequired();

            builder.Property(e => e.IndId)
                .HasColumnName(nameof(CORIndToDepartment.IndId))
                .IsRequired();

            builder.Property(e => e.RoleId)
                .HasColumnName(nameof(CORIndToDepartment.RoleId))
                .IsRequired();

            builder.Property(e => e.LinkTypeId)
                .HasColumnName(nameof(CORIndToDepartment.LinkTypeId))
                .IsRequired();

            // A department and individual pair can hold only one row, whatever its role. For
            // example, individual 3 in department 8 with RoleId 1 and again with RoleId 2 would
            // collide on IX_DepToIndLink.
            builder.HasIndex(e => new { e.DepartmentId, e.IndId }).HasDatabaseName("IX_DepToIndLink").IsUnique();
        }

    }
}

/*
 * Maps the CORAchToAchInheritance entity to the CORAchToAch_Inheritance table through the
 * EntityMapping base. The base receives the table name and a lambda selecting Id.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToAchInheritanceMapping : EntityMapping<CORAchToAchInheritance>, IAttainStorageMapping
{
   public CORAchToAchInheritanceMapping()
   : base("CORAchToAch_Inheritance", (x => x.Id)) {}   

   /// <summary>
   /// The five columns only get explicit names. None is marked required and no index is declared,
   /// so nullability follows the property types.
   /// </summary>
   protected override void OnConfigure(EntityTypeBuilder<CORAchToAchInheritance> builder)
   {
      builder.Property(e => e.Ach1Id).HasColumnName("Ach1Id");
      builder.Property(e => e.Ach2Id).HasColumnName("Ach2Id");
      builder.Property(e => e.Direction).HasColumnName("Direction");
      builder.Property(e => e.Degree).HasColumnName("Degree");
      builder.Property(e => e.Path).HasColumnName("Path");
   }
}

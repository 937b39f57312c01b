/*
 * Configures the live support entity, passing the table name "CORSupport" and the Id key to the
 * base mapping, while the other versionable mappings here use the parameterless base constructor.
 * Platform, Description, AppLog and CategoryId are required; StatusId may be null.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORSupportMapping : VersionableMapping<CORSupport>, IAttainStorageMapping
    {
        public CORSupportMapping() : base(
            "CORSupport",
            e => e.Id)
        {
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORSupport> builder)
        {

            builder.Property(e => e.Platform)
                .HasColumnName("Platform")
                .IsRequired();

            builder.Property(e => e.Description)
                .HasColumnName("Description")
                .IsRequired();

            builder.Property(e => e.AppLog)
                .HasColumnName("AppLog")
                .IsRequired();

            builder.Property(e => e.CategoryId)
                .HasColumnName("CategoryId")
                .IsRequired();

            builder.Property(e => e.StatusId)
                .HasColumnName("StatusId");

            // No foreign key property is named, so EF Core picks one by convention, and IsRequired
            // makes every support row need an account.
            builder.HasOne(e => e.Account)
                .WithMany()
                .IsRequired();
        }
    }
}

/*
 * Configures the live CORAccount table, keyed on Id through the base constructor, with the login,
 * password, lockout, MFA and ETL columns of an account. OnConfigureVersionable receives the entity
 * builder and sets each column name, the NOT NULL rules, the datetime2 timestamps and two unique
 * indexes. Column names match CORAccountHistoryMapping, so the same fields line up across the live
 * and history tables.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORAccountMapping : VersionableMapping<CORAccount>, IAttainStorageMapping
    {
        /// <summary>
        /// The table name and key selector go to VersionableMapping; the key here is Id.
        /// </summary>
        public CORAccountMapping() : base(
            "CORAccount",
            e => e.Id)
        { }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORAccount> builder)
        {
            // HasMaxLength(100) bounds the stored login, so a longer value is rejected by the
            // database on save, and IsRequired makes the column NOT NULL.
            builder.Property(e => e.Login)
                .HasColumnName("Login")
                .IsRequired()
                .HasMaxLength(100);

            builder.Property(e => e.Password)
                .HasColumnName("Password")
                .IsRequired();

            builder.Property(e => e.UniqueId)
                .HasColumnName("UniqueId")
                .IsRequired();

            builder.Property(e => e.Active)
                .HasColumnName("Active")
                .IsRequired();

            builder.Property(e => e.IndId)
                .HasColumnName("IndId");

            builder.Property(e => e.RoleId)
                .HasColumnName("RoleId")
                .IsRequired();

            builder.Property(e => e.IgnoreEtl)
                .HasColumnName("IgnoreEtl")
                .IsRequired();

            builder.Property(e => e.EtlIssue)
                .HasColumnName("EtlIssue")
                .IsRequired();

            builder.Property(e => e.Highlights)
                .HasColumnName("Highlights");

            builder.Property(e => e.RemindLater)
                .HasColumnName("RemindLater")
                .HasColumnType("datetime2");

            builder.Property(e => e.FailedSignInAttemptTime)
            .HasColumnName("FailedSignInAttemptTime")
            .HasColumnType("datetime2");
                

            // With the database default 0, an insert that leaves the count at 0 lets the database
            // supply it, while a value such as 2 is written as given.
            builder.Property(e => e.FailedSignInAttempts)
                .HasColumnName("FailedSignInAttempts")
                .HasDefaultValue(0)
                .IsRequired();

            builder.Property(e => e.LockoutStartTime)
                .HasColumnName("LockoutStartTime")
                .HasColumnType("datetime2");

            builder.Property(e => e.PermanentLockout)
                .HasColumnName("PermanentLockout")
                .HasDefaultValue(false)
                .IsRequired();

            builder.Property(e => e.MfaConfigured)
                .HasColumnName("MfaConfigured")
                .IsRequired();

            builder.Property(e => e.MfaSecret)
                .HasColumnName("MfaSecret");

            builder.Property(e => e.MfaAttemptTime)
                .HasColumnName("MfaAttemptTime")
                .HasColumnType("datetime2");

            builder.Property(e => e.PasswordTemporary)
                .HasColumnName("PasswordTemporary")
                .IsRequired();

            builder.Property(e => e.PasswordExpire)
                .HasColumnName("PasswordExpire")
                .HasColumnType("datetime2");

            builder.Property(e => e.ManualLockTime)
                .HasColumnName("ManualLockTime")
                .HasColumnType("datetime2");

            builder.Property(e => e.LiveDate)
                .HasColumnName("LiveDate")
                .HasColumnType("datetime2");

            // The unique index IX_AccName makes an insert or update fail with a database error
            // when another account already has the same Login.
            builder.HasIndex(e => e.Login)
                .HasDatabaseName("IX_AccName")
                .IsUnique();

            // IX_IndId is unique, so two accounts cannot share one IndId value.
            builder.HasIndex(e => e.IndId)
              .HasDatabaseName("IX_IndId")
              .IsUnique();
        }
    }
}

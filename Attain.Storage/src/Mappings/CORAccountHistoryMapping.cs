/*
 * Maps the account history entity onto the CORAccount_History table, giving each tracked account
 * field an explicit column name that matches the live CORAccount table. Columns are set through
 * the inherited Property helper inside OnConfigureHistory, not through the builder argument.
 * Compared with CORAccountMapping, most fields here have no IsRequired, no length limit and no
 * unique index, so the history table can hold several rows for one Login or IndId.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORAccountHistoryMapping : HistoryMapping<CORAccountHistory>, IAttainStorageMapping
    {
        public CORAccountHistoryMapping() : base("CORAccount_History") { }

        protected override void OnConfigureHistory(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<CORAccountHistory> builder)
        {
            Property(e => e.Login)
                .HasColumnName("Login");

            Property(e => e.Password)
                .HasColumnName("Password");

            Property(e => e.Active)
                .HasColumnName("Active");

            Property(e => e.IndId)
                .HasColumnName("IndId");

            Property(e => e.RoleId)
                .HasColumnName("RoleId");

            Property(e => e.UniqueId)
                .HasColumnName("UniqueId");

            Property(e => e.IgnoreEtl)
                .HasColumnName("IgnoreEtl");

            Property(e => e.EtlIssue)
                .HasColumnName("EtlIssue");

            Property(e => e.Highlights)
                .HasColumnName("Highlights");

            // datetime2 is the SQL Server date and time type; each timestamp here uses it, so
            // history columns have the same type the live table uses for these fields.
            Property(e => e.RemindLater)
                .HasColumnName("RemindLater")
                .HasColumnType("datetime2");

            Property(e => e.FailedSignInAttemptTime)
            .HasColumnName("FailedSignInAttemptTime")
            .HasColumnType("datetime2");

            // Default 0 together with IsRequired gives a NOT NULL column. With EF Core, an insert
            // whose value is the CLR default 0 leaves the column out so the database default fills
            // it, while a count such as 3 is written as given.
            Property(e => e.FailedSignInAttempts)
                .HasColumnName("FailedSignInAttempts")
                .HasDefaultValue(0)
                .IsRequired();

            Property(e => e.LockoutStartTime)
                .HasColumnName("LockoutStartTime")
                .HasColumnType("datetime2");

            // PermanentLockout keeps the same NOT NULL, default-false rule as the live table, and
            // is one of only two columns here marked required.
            Property(e => e.PermanentLockout)
                .HasColumnName("PermanentLockout")
                .HasDefaultValue(false)
                .IsRequired();

            Property(e => e.MfaConfigured)
                .HasColumnName("MfaConfigured");

            Property(e => e.MfaSecret)
                .HasColumnName("MfaSecret");

            Property(e => e.MfaAttemptTime)
                .HasColumnName("MfaAttemptTime")
                .HasColumnType("datetime2");

            Property(e => e.PasswordTemporary)
                .HasColumnName("PasswordTemporary");

            Property(e => e.PasswordExpire)
                .HasColumnName("PasswordExpire")
                .HasColumnType("datetime2");

            Property(e => e.ManualLockTime)
                .HasColumnName("ManualLockTime")
                .HasColumnType("datetime2");

            Property(e => e.LiveDate)
                .HasColumnName("LiveDate")
                .HasColumnType("datetime2");
        }
    }
}

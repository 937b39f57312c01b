/*
 * Maps EXTScimLog entities onto the EXTScimLog table, where each log line belongs to exactly one
 * EXTScimRequest. The mapping is exported as an IScimStorageMapping, so it is picked up along with
 * the other SCIM mappings.
 */
using Attain.Module.Scim.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim.Storage.Mappings
{
    /// <summary>
    /// The log lines of the SCIM requests (table EXTScimLog, each line of one EXTScimRequest).
    /// </summary>
    [Export(typeof(IScimStorageMapping))]
    public class EXTScimLogMapping : EntityMapping<EXTScimLog>, IScimStorageMapping
    {
        /// <summary>
        /// The base class receives the table name and Id as the key.
        /// </summary>
        public EXTScimLogMapping() : base(
            "EXTScimLog",
            e => e.Id)
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<EXTScimLog> builder)
        {
            builder.Property(e => e.Kind).HasColumnName("Kind").IsRequired();
            builder.Property(e => e.Message).HasColumnName("Message").IsRequired();
            builder.Property(e => e.Time).HasColumnName("Time").IsRequired();
            // WithMany() leaves no collection on the request side. Restrict means a request cannot
            // be deleted while log lines still reference it, the same rule as the foreign key the
            // migration creates.
            builder.HasOne(e => e.Request).WithMany()
                   .HasForeignKey(e => e.RequestId)
                   .OnDelete(DeleteBehavior.Restrict);
        }
    }
}

/*
 * Names ten columns of the link type history entity. They come in numbered pairs (Title1/Title2,
 * LinkedTitle1/LinkedTitle2, Subject1Id/Subject2Id) plus InternalRef, Direction, Active and
 * Default. Like the other history mappings, it only assigns column names and sets no required
 * flags, lengths or indexes.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// This mapping carries StorageExport instead of the Export attribute the other mappings use,
    /// and the file does not import Microsoft.Extensions.DependencyInjection.
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class REFLinkTypeHistoryMapping : HistoryMapping<REFLinkTypeHistory>, IAttainStorageMapping
    {
        public REFLinkTypeHistoryMapping() : base("REFLinkType_History") 
        { 
        }
        
        protected override void OnConfigureHistory(EntityTypeBuilder<REFLinkTypeHistory> builder)
        {
            Property(e => e.Title1).HasColumnName("Title1");
            Property(e => e.LinkedTitle1).HasColumnName("LinkedTitle1"); 
            Property(e => e.Title2).HasColumnName("Title2");
            Property(e => e.LinkedTitle2).HasColumnName("LinkedTitle2");
            Property(e => e.InternalRef).HasColumnName("InternalRef");
            Property(e => e.Direction).HasColumnName("Direction");
            Property(e => e.Active).HasColumnName("Active");
            Property(e => e.Default).HasColumnName("Default");
            Property(e => e.Subject1Id).HasColumnName("Subject1Id");
            Property(e => e.Subject2Id).HasColumnName("Subject2Id");
        }
    }
}

/*
 * Maps CORIndToAttachmentHistory through LinkHistoryMapping, handing the base the name
 * CORIndToAttachment_History. It maps the link's three id columns under their property names.
 * Unlike the live CORIndToAttachment mapping, it marks nothing required and declares no index.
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
    public class CORIndToAttachmentHistoryMapping
        : LinkHistoryMapping<CORIndToAttachmentHistory>, IAttainStorageMapping
    {
        
        public CORIndToAttachmentHistoryMapping() : base("CORIndToAttachment_History")
        { 
            
        }

        protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORIndToAttachmentHistory> builder)
        {
            // These three columns mirror the IndId, AttachmentId and LinkTypeId columns configured
            // in CORIndToAttachmentMapping.
            builder.Property(e => e.IndId)
                .HasColumnName(nameof(CORIndToAttachmentHistory.IndId));

            builder.Property(e => e.AttachmentId)
                .HasColumnName(nameof(CORIndToAttachmentHistory.AttachmentId));

            builder.Property(e => e.LinkTypeId)
                .HasColumnName(nameof(CORIndToAttachmentHistory.LinkTypeId));
        }

    }
}

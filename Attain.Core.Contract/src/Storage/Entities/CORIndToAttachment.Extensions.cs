/*
 * Converts an individual-to-attachment link into the attachment's list item model by delegating to
 * CORAttachment.ToItemModel on its Attachment.
 */
using Attain.Contract.Models;
using System;

namespace Attain.Storage.Entities
{
    public static class CORIndToAttachmentExtensions
    {
        public static AttachmentItemModel ToAttachmentItemModel(this CORIndToAttachment corInd2Att, Func<int, string> getName)
        {
            var corAttachment = corInd2Att.Attachment;
            return corAttachment.ToItemModel(getName);
        }
    }
}

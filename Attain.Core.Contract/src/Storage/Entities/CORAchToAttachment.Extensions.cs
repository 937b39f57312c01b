/*
 * Converts an achievement-to-attachment link into the attachment's list item model by delegating
 * to CORAttachment.ToItemModel, and returns null when the link's Attachment is null.
 */
using Attain.Contract.Models;
using System;

namespace Attain.Storage.Entities
{
    public static class CORAchToAttachmentExtensions
    {
        public static AttachmentItemModel ToAttachmentItemModel(this CORAchToAttachment corAch2Att, Func<int, string> getName)
        {
            var corAttachment = corAch2Att.Attachment;
            if (corAttachment == null)
            {
                return null;
            }
            return corAttachment.ToItemModel(getName);
        }
    }
}

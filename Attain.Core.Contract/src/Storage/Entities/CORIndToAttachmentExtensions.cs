/*
 * Maps an individual-to-attachment link to an attachment list item through the attachment's
 * ToItemModel. The Attachment navigation must be loaded for this call.
 */
using Attain.Contract.Models;
using System;

namespace Attain.Storage.Entities
{
    public static class CORIndToAttachmentExtensions
    {
        public static AttachmentItemModel ToAttachmentItemModel(this CORIndToAttachment corInd2Att, Func<int, string> getName)
        {
            return corInd2Att.Attachment.ToItemModel(getName);
        }
    }
}

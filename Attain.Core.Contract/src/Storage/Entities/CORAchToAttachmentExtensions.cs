/*
 * Maps an Ach-to-attachment link to an attachment list item by handing the linked attachment to
 * its ToItemModel mapper. It returns null when the link has no Attachment loaded.
 */
using Attain.Contract.Models;
using System;

namespace Attain.Storage.Entities
{
    public static class CORAchToAttachmentExtensions
    {
        public static AttachmentItemModel ToAttachmentItemModel(this CORAchToAttachment corAch2Att, Func<int, string> getName)
        {
            var corAtt = corAch2Att.Attachment;
            if (corAtt == null) return null;

            return corAtt.ToItemModel(getName);
        }
    }
}

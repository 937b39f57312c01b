/*
 * Entity that links one action to one attachment by their ids, with a companion history type. When
 * a history record is built through the base class hook, both link ids are copied onto it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Entities
{
    public class ITGActToAtt : LinkWithHistory<ITGActToAttHistory>
    {
        [ForeignKey(nameof(Action))]
        public int ActionId { get; set; }

        [ForeignKey(nameof(Attachment))]
        public int AttachmentId { get; set; }

        public virtual ITGAction? Action { get; set; }

        public virtual CORAttachment? Attachment { get; set; }

        /// <summary>
        /// Only the two link ids are set on the history record here.
        /// </summary>
        protected override void OnCreateLinkHistory(ITGActToAttHistory history)
        {
            history.ActionId = ActionId;
            history.AttachmentId = AttachmentId;
        }
    }

    public class ITGActToAttHistory : LinkHistory
    {
        public int ActionId { get; set; }

        public int AttachmentId { get; set; }
    }
}

/*
 * Versioned event record holding a correlation id, numeric type, status and error codes, sender,
 * recipient, data, an optional template and the sent message. OnCreateHistory copies each of these
 * eleven stored values into SYSEventOldHistory, so a field added here needs a counterpart and a
 * copy line there.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSEventOld : VersionableWithHistory<SYSEventOldHistory>
    {
        public override int Id { get; set; }
        public Guid? CorrelId { get; set; }
        public int TypeRef { get; set; }
        public int StatusRef { get; set; }
        public int ErrorCode { get; set; }
        public string Sender { get; set; }
        public string Receipient { get; set; }
        /// <summary>
        /// Has no ForeignKey attribute, so no navigation is mapped for the account.
        /// </summary>
        public int? AccountId { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Nullable key, so the Template relationship is optional. Only the key, not the
        /// navigation, is copied to history.
        /// </summary>
        [ForeignKey("Template")]
        public int? TemplateId { get; set; }
        public virtual REFTemplate Template { get; set; }

        public string SentMessage { get; set; }

        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        override public int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSEventOldHistory history)
        {
            history.Id = Id;
            history.CorrelId = CorrelId;
            history.TypeRef = TypeRef;
            history.StatusRef = StatusRef;
            history.ErrorCode = ErrorCode;
            history.Sender = Sender;
            history.Receipient = Receipient;
            history.AccountId = AccountId;
            history.Data = Data;
            history.TemplateId = TemplateId;
            history.SentMessage = SentMessage;
        }
    }
}

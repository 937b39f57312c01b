/*
 * Snapshot of SYSEventOld with the same eleven properties and types, and Receipient spelled as in
 * the entity. It has no navigation properties, so TemplateId is kept as a bare nullable key.
 */
using Attain.Storage.Contract;
using System;

namespace Attain.Storage.Entities
{
    public class SYSEventOldHistory : History
    {
        public int Id { get; set; }
        public Guid? CorrelId { get; set; }
        public int TypeRef { get; set; }
        public int StatusRef { get; set; }
        public int ErrorCode { get; set; }
        public string Sender { get; set; }
        public string Receipient { get; set; }
        public int? AccountId { get; set; }
        public string Data { get; set; }
        public int? TemplateId { get; set; }
        public string SentMessage { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}

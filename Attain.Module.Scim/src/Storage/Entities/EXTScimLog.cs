/*
 * Entity for one log entry tied to a stored SCIM request through the RequestId foreign key, with
 * an optional record number, kind, error code, message, time and JSON payload.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Attain.Module.Scim.Storage.Entities
{
    public class EXTScimLog
    {
        public int Id { get; set; }
        [ForeignKey("Request")]
        public int RequestId { get; set; }
        public virtual EXTScimRequest Request { get; set; }
        public int? RecordNumber { get; set; }
        public string Kind { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }
        public string JsonData { get; set; }
    }
}

/*
 * Entity for one stored SCIM request: its URI, size, content and extract source, plus counts of
 * total records, record errors and validation errors, total time and timestamp.
 */
using Attain.Contract.Enums;
using System;

namespace Attain.Module.Scim.Storage.Entities
{
    public class EXTScimRequest
    {
        public int Id { get; set; }
        public string Uri { get; set; }
        public double Size { get; set; }
        public string Content { get; set; }
        public ExtractSource Source { get; set; }
        public int TotalRecords { get; set; }
        public int RecordErrors { get; set; }
        public int ValidationErrors { get; set; }
        public double TotalTime { get; set; }
        public DateTime Time { get; set; }
    }
}

using Attain.Contract.Enums;
using System;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// Tracks an extract.
    /// </summary>
    public class EXTExtract
    {
        /// <summary>
        /// Unique reference.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Path of this file on lakehouse.
        /// </summary>
        public string Uri { get; set; }
        /// <summary>
        /// Size of the file in Mb.
        /// </summary>
        public double Size { get; set; }
        /// <summary>
        /// JSON content with file summary.
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// Source of the extract.
        /// </summary>
        
        public ExtractSource Source { get; set; }
        /// <summary>
        /// Total number of record of this extract.
        /// </summary>
        public int TotalRecords { get; set; }
        /// <summary>
        /// Total number of records with some error.
        /// </summary>
        public int RecordErrors { get; set; }
        /// <summary>
        /// Total number of validation issues.
        /// </summary>
        public int ValidationErrors { get; set; }
        /// <summary>
        /// Time in seconds.
        /// </summary>
        public double TotalTime { get; set; }
       
        /// <summary>
        /// Time of processing.
        /// </summary>
        public DateTime Time { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// Tracks a java file extraction and transformation process.
    /// </summary>
    public class EXTLog
    {
        /// <summary>
        /// Unique reference.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Extract id that generates this log.
        /// </summary>
        [ForeignKey("Extract")]
        public int ExtractId { get; set; }
        public virtual EXTExtract Extract { get; set; }
        /// <summary>
        /// Specific file record row.
        /// </summary>
        public int? RowNumber { get; set; }
        /// <summary>
        /// Error | Transformation | Validation.
        /// </summary>
        public string Kind { get; set; }
        /// <summary>
        /// Error, Transformation or Validation code.
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// Changed value or validation message.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Time of processing.
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// Original data (Ind1)
        /// </summary>
        public string JsonData { get; set; }
    }
}

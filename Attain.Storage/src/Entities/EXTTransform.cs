using Attain.Contract.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// Transformations applied to the Extracted data.
    /// </summary>
    public class EXTTransform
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
        /// Przelewy24 | Transunion.
        /// </summary>
        public TransformCategory Category { get; set; }
        /// <summary>
        /// Specific file record row.
        /// </summary>
        public int RowNumber { get; set; }
        /// <summary>
        /// TIN, Phone Number, Email, etc.
        /// </summary>
        [ForeignKey("FieldName")]
        public int FieldNameId { get; set; }
        public virtual EXTFieldName FieldName { get; set; }
        /// <summary>
        /// Old or new value depending on the context.
        /// </summary>
        public string FieldValue { get; set; }
        /// <summary>
        /// Time of processing.
        /// </summary>
        public DateTime Time { get; set; }
    }
}

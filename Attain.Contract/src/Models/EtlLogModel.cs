/*
 * Log entry for an import extract: kind, optional row number and error type, message and time.
 */
using Attain.Contract.Enums;
using System;

namespace Attain.Contract.Models
{
    public class EtlLogModel
    {
        public int Id { get; set; }
        public int ExtractId { get; set; }
        /// <summary>
        /// Nullable, so entries not tied to a row can leave it empty.
        /// </summary>
        public int? RowNumber { get; set; }
        public string Kind { get; set; }
        public EtlErrorType? ErrorType { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }
    }
}

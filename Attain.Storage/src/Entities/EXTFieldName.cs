using System;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// File names / providers.
    /// </summary>
    public class EXTFieldName
    {
        /// <summary>
        /// Unique reference.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Field name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Time of processing.
        /// </summary>
        public DateTime Time { get; set; }
    }
}

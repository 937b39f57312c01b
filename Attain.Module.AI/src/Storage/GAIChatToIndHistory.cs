/*
 * Snapshot row for a GAIChatToInd change. It holds the chat, individual and role ids as nullable
 * ints and has no navigation properties, so history refers to those records by id alone. The
 * association's OnCreateHistory fills the three ids.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Historical record type for <see cref="GAIChatToInd"/>.
    /// </summary>
    public class GAIChatToIndHistory : SharedHistory<int>
    {
        /// <summary>
        /// Unique identifier for the historical record.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Chat session ID at the time of the historical record.
        /// </summary>
        public int? ChatId { get; set; }
        
        /// <summary>
        /// Individual ID at the time of the historical record.
        /// </summary>
        public int? IndId { get; set; }
        
        /// <summary>
        /// Role ID at the time of the historical record.
        /// </summary>
        public int? RoleId { get; set; }

        /// <summary>
        /// Sets the integer ID of the object.
        /// </summary>
        /// <param name="id">The unique ID to set</param>
        public override void SetRecordId(int id)
        {
            // Sets only Id; the three link ids come from the association's OnCreateHistory.
            this.Id = id;
        }
    }
}

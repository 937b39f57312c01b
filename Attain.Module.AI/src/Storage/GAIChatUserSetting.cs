/*
 * Holds per-account chat data, a free-text Memory, where a null AccountId marks the app-wide
 * default row. GetRecordId and OnCreateHistory connect it to its versioned base, which keeps
 * GAIChatUserSettingHistory snapshots of Memory and AccountId.
 */
using System.ComponentModel.DataAnnotations;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Represents user-specific AI chat settings.
    /// </summary>
    public class GAIChatUserSetting : SharedVersionableWithHistory<GAIChatUserSettingHistory, int>
    {
        /// <summary>
        /// Unique identifier for the user setting record.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// The account ID this setting belongs to (null for app-wide default).
        /// </summary>
        public int? AccountId { get; set; }
        
        /// <summary>
        /// Memory: Personal information about the user to help AI understand context.
        /// </summary>
        public string? Memory { get; set; }

        /// <summary>
        /// Returns the integer ID of the object.
        /// </summary>
        public override int GetRecordId()
        {
            return this.Id;
        }

        /// <summary>
        /// Called when creating a historical record.
        /// </summary>
        /// <param name="history">The history record to be updated</param>
        protected override void OnCreateHistory(GAIChatUserSettingHistory history)
        {
            // AccountId is copied as well, so a snapshot shows whose memory it held, with null
            // meaning the app-wide default.
            history.Memory = this.Memory;
            history.AccountId = this.AccountId;
        }
    }
}

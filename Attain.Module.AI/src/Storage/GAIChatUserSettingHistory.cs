/*
 * Snapshot row for a GAIChatUserSetting change. Memory and AccountId are copied from the live
 * record by its OnCreateHistory, a null AccountId again means the app-wide default, and
 * SetRecordId stores the given id in Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Historical record for GAIChatUserSetting changes.
    /// </summary>
    public class GAIChatUserSettingHistory : SharedHistory<int>
    {
        /// <summary>
        /// Unique identifier for the settings record.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Memory text.
        /// </summary>
        public string? Memory { get; set; }

        /// <summary>
        /// The account ID this setting belongs to.
        /// </summary>
        public int? AccountId { get; set; }

        /// <summary>
        /// Sets the integer ID of the object.
        /// </summary>
        public override void SetRecordId(int id)
        {
            this.Id = id;
        }
    }
}

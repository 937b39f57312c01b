/*
 * Snapshot row for a GAIChatSession change, filled by the session's OnCreateHistory with its
 * title, participant id and options. SetRecordId stores the given id in Id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Represents a discussion session with an OpenAI window
    /// </summary>
    public class GAIChatSessionHistory : SharedHistory<int>
    {
        /// <summary>
        /// integer representing the record's unique ID in the database
        /// </summary>
        public int Id { get; set; }

        public string Title { get; set; }
        /// <summary>
        /// Nullable here, although the session's ParticipantId is a plain int, so a history row can
        /// exist without a value in this column.
        /// </summary>
        public int? ParticipantId { get; set; }

        public string Options { get; set; }

        /// <summary>
        /// Sets the integer ID of the object.
        /// <para>
        /// This method can be used to assign the integer ID of the object,
        /// if it has an ID that can be represented by an integer. Please 
        /// ensure that the ID you are setting is within the range of the 
        /// integer type.
        /// </para>
        /// </summary>
        public override void SetRecordId(int id)
        {
            this.Id = id;
        }
    }
}

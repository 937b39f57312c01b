/*
 * Holds one chat session: its title, participant id, hidden flag and options string, plus
 * collections of its messages and of its links to individuals. Role is marked NotMapped, so it
 * exists only on the loaded object and is never stored or copied into history. The versioned base
 * receives the key from GetRecordId and a snapshot from OnCreateHistory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Represents a discussion session with an OpenAI window
    /// </summary>
    public class GAIChatSession : SharedVersionableWithHistory<GAIChatSessionHistory, int>
    {
        /// <summary>
        /// integer representing the record's unique ID in the database
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Returns the title for this session.
        /// </summary>
        public string Title { get; set; } = String.Empty;

        /// <summary>
        /// The deployment being used by this session
        /// </summary>
        public int ParticipantId { get; set; }

        /// <summary>
        /// The role associated with this chat session.
        /// </summary>
        [NotMapped]
        public Role Role { get; set; }

        /// <summary>
        /// The list of messages associated with this thread
        /// </summary>
        public virtual ICollection<GAIChatMessage> Messages { get; set; } = new List<GAIChatMessage>();

        /// <summary>
        /// List of individual associations for this chat session.
        /// </summary>
        public virtual ICollection<GAIChatToInd> IndLinks { get; set; } = new List<GAIChatToInd>();
        
        public bool Hidden { get; set; }

        /// <summary>
        /// Has no default, so it stays null until set; it is copied into history as the same text.
        /// </summary>
        public string Options { get; set; }

        /// <summary>
        /// Returns the integer ID of the object.
        /// </summary>
        public override int GetRecordId()
        {
            return this.Id;
        }

        /// <summary>
        /// Called when creating a historical record of the chat session.
        /// </summary>
        /// <param name="history">The history record to be updated</param>
        protected override void OnCreateHistory(GAIChatSessionHistory history)
        {
            // Only scalar columns go into the snapshot; the Messages and IndLinks collections and
            // the unmapped Role are left out, so history does not record which messages or links a
            // session had.
            history.Title = this.Title;
            history.ParticipantId = this.ParticipantId;
            history.Hidden = this.Hidden;
            history.Options = this.Options;
        }
    }
}

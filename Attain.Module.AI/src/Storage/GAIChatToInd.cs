/*
 * Links a chat session to an individual under a security role, one row per pairing. ChatId, IndId
 * and RoleId are foreign keys, and their ForeignKey attributes name the Chat, Ind and Role
 * navigations. GAIChatSession.IndLinks holds these rows from the session side. The Role here is a
 * stored SECRole, unlike the unmapped Role on the session. GetRecordId and OnCreateHistory tie it
 * to its versioned base.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Represents an association between GAI session and CORInd.
    /// </summary>
    public class GAIChatToInd : SharedVersionableWithHistory<GAIChatToIndHistory, int>
    {
        /// <summary>
        /// Unique identifier for this association.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Chat session ID.
        /// </summary>
        [ForeignKey("Chat")]
        public int ChatId { get; set; }
        
        /// <summary>
        /// Individual ID.
        /// </summary>
        [ForeignKey("Ind")]
        public int IndId { get; set; }
        
        /// <summary>
        /// Role ID.
        /// </summary>
        [ForeignKey("Role")]
        public int RoleId { get; set; }

        /// <summary>
        /// Navigation property to the chat session.
        /// </summary>
        public virtual GAIChatSession Chat { get; set; }
        
        /// <summary>
        /// Navigation property to the individual.
        /// </summary>
        public virtual CORInd Ind { get; set; }

        /// <summary>
        /// Navigation property to the role.
        /// </summary>
        public virtual SECRole Role { get; set; }

        /// <summary>
        /// Returns the integer ID of the object.
        /// </summary>
        /// <returns>The unique ID</returns>
        public override int GetRecordId()
        {
            return this.Id;
        }

        /// <summary>
        /// Called when creating a historical record of the chat-to-individual association.
        /// </summary>
        /// <param name="history">The history record to be updated</param>
        protected override void OnCreateHistory(GAIChatToIndHistory history)
        {
            // Only the three id values are copied, not the navigation objects, so a history row
            // records which ids were linked at that moment.
            history.ChatId = this.ChatId;
            history.IndId = this.IndId;
            history.RoleId = this.RoleId;
        }
    }
}

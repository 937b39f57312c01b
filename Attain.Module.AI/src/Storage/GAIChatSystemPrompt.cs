using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Represents the system prompt/prefix for a chat session
    /// </summary>
    public class GAIChatSystemPrompt : SharedVersionable<int>
    {
        /// <summary>
        /// Unique identifier for the system prompt
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// ID of the chat session this system prompt belongs to
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// The system prompt text/prefix for the chat session
        /// </summary>
        public string Prompt { get; set; } = string.Empty;

        /// <summary>
        /// Navigation property to the chat session
        /// </summary>
        [ForeignKey("SessionId")]
        public virtual GAIChatSession? Session { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Records the details of a tool (function) call made by the AI assistant.
    /// </summary>
    public class GAIChatToolCall : SharedVersionable<int>
    {
        /// <summary>
        /// Unique identifier for the tool call.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// ID of the chat message that triggered this tool call.
        /// </summary>
        public int MessageId { get; set; }
        
        /// <summary>
        /// Name of the function that was called.
        /// </summary>
        public string FunctionName { get; set; } = string.Empty;
        
        /// <summary>
        /// Tool call ID from OpenAI API (returned in the response).
        /// </summary>
        public string? CallId { get; set; }

        /// <summary>
        /// Type of tool call (e.g., function_call, file_search_call).
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// JSON-serialized arguments passed to the function.
        /// </summary>
        public string? Arguments { get; set; }

        /// <summary>
        /// JSON-serialized result returned by the function.
        /// </summary>
        public string? Result { get; set; }

        /// <summary>
        /// Duration of the tool call execution.
        /// </summary>
        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// Navigation property to the chat message.
        /// </summary>
        [ForeignKey("MessageId")]
        public virtual GAIChatMessage? Message { get; set; }
    }
}

using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Utility service interface for chat session management.
    /// </summary>
    public interface IChatUtilityService : IAiCoreUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Builds realtime instructions for a session.
        /// </summary>
        Task<string> BuildRealtimeInstructionsAsync(int sessionId, UiContextModel? uiContext = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a specific chat session.
        /// </summary>
        Task<ChatSessionModel?> GetSessionAsync(int sessionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the latest session (global fallback).
        /// </summary>
        Task<ChatSessionModel?> GetLatestSessionAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the latest session for a scope (Tkey=0).
        /// </summary>
        Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the latest session for a scope and scoped entity ID (Tkey).
        /// </summary>
        Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, int id, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves all active sessions for a user.
        /// </summary>
        Task<List<ChatSessionModel>> GetUserSessionsAsync(int accountId, bool includeHidden = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new chat session.
        /// </summary>
        Task<ChatSessionModel> CreateSessionAsync(string title, int accountId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates the title of a chat session.
        /// </summary>
        Task<ChatSessionModel?> UpdateSessionTitleAsync(string title, int sessionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a chat session.
        /// </summary>
        Task DeleteSessionAsync(int sessionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Toggles the visibility of a chat session.
        /// </summary>
        Task<ChatSessionModel?> ToggleSessionVisibilityAsync(int sessionId, bool show, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves attachment metadata.
        /// </summary>
        Task<ChatAttachmentModel?> GetAttachmentAsync(int attachmentId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Uploads, extracts, and indexes an attachment for a message.
        /// </summary>
        Task<ChatAttachmentParsedModel> UploadAttachmentAsync(int messageId, string fileName, string contentType, byte[] data, IProgressHandler progressHandler, CancellationToken cancellationToken = default);

        /// <summary>
        /// Uploads, extracts, and indexes a session-scoped attachment.
        /// </summary>
        Task<ChatAttachmentParsedModel> UploadSessionAttachmentAsync(int sessionId, string fileName, string contentType, byte[] data, IProgressHandler progressHandler, Func<ChatAttachmentParsedModel, Task>? onStored = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves the result of a previously executed tool call.
        /// </summary>
        Task<ChatToolCallModel?> GetToolCallResultAsync(string callId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Shares a session with another individual.
        /// </summary>
        Task ShareSessionAsync(int sessionId, int indId, int mask, CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes sharing from a session.
        /// </summary>
        Task UnshareSessionAsync(int linkId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Fetches real-time deployment availability across providers.
        /// </summary>
        Task<List<DeploymentInfoModel>> GetDeploymentsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns all platform tools that can be called from chat, freshly built on every call.
        /// </summary>
        List<AvailableToolModel> GetAvailableTools();

        /// <summary>
        /// Returns all platform tools available for chat models.
        /// </summary>
        Task<List<AvailableToolModel>> GetAvailableToolsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves a user message to a session.
        /// </summary>
        Task<int> SaveUserMessageAsync(ChatCompletionRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Persists an assistant message along with any tool calls.
        /// </summary>
        Task<ChatMessageModel> SaveAssistantMessageAsync(int sessionId, string content, List<ChatToolCallModel> toolCalls, CancellationToken cancellationToken = default);

        /// <summary>
        /// Executes chat and persists resulting messages.
        /// </summary>
        Task<ChatCompletionResponse> CompleteChatAsync(ChatCompletionRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Processes attachments and injects extracted text/images into the request.
        /// </summary>
        Task<ChatCompletionRequest> ProcessAttachmentsAsync(ChatCompletionRequest request, IList<ChatAttachmentUpload>? files, IProgressHandler progressHandler, CancellationToken cancellationToken = default);

        /// <summary>
        /// Continues chat without saving user message (already saved).
        /// </summary>
        Task ContinueConversationAsync(ChatCompletionRequest request, IProgressHandler progressHandler, CancellationToken cancellationToken = default);

        /// <summary>
        /// Streams (SSE) a chat response for a specific session.
        /// </summary>
        Task StreamConversationAsync(ChatCompletionRequest request, IProgressHandler progressHandler, CancellationToken cancellationToken = default);

        /// <summary>
        /// Submits a user's feedback (rating and reason) on a message.
        /// </summary>
        Task<ChatMessageFeedbackModel> SubmitFeedbackAsync(int messageId, ChatFeedbackRequest request, CancellationToken cancellationToken = default);
    }
}

/*
 * Declares the chat contract for callers that depend on IChatService: sessions, attachments, tool
 * calls, sharing, deployments, completion and streaming, feedback and chat actions. Every method
 * is asynchronous and accepts a cancellation token. ChatService implements it by forwarding each
 * call to its two helpers. The interface also extends ICoreService and IServiceWithCache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Services
{
	/// <summary>
	/// Chat sessions, messages, attachments and actions (the chat controller's calls).
	/// </summary>
	public interface IChatService : ICoreService, IServiceWithCache
	{
		/// <summary>
		/// Default parameter values come from the type the caller compiles against. The defaults
		/// here must therefore match those repeated in ChatService, or the same call would behave
		/// differently through the class and through the interface.
		/// </summary>
		Task<ChatSessionModel?> GetSessionAsync(int sessionId, CancellationToken cancellationToken = default);
		/// <summary>
		/// The token is declared without a default, so a call to GetLatestSessionAsync with no
		/// arguments matches no overload and does not compile.
		/// </summary>
		Task<ChatSessionModel?> GetLatestSessionAsync(CancellationToken cancellationToken);
		Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, CancellationToken cancellationToken);
		Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, int id, CancellationToken cancellationToken);
		Task<List<ChatSessionModel>> GetUserSessionsAsync(int accountId, bool includeHidden = false, CancellationToken cancellationToken = default);
		/// <summary>
		/// The nullable returns on the lookups mean callers must check for null, whereas creation
		/// declares a non-null result.
		/// </summary>
		Task<ChatSessionModel> CreateSessionAsync(string title, int accountId, CancellationToken cancellationToken = default);
		Task<ChatSessionModel?> UpdateSessionTitleAsync(string title, int sessionId, CancellationToken cancellationToken = default);
		Task DeleteSessionAsync(int sessionId, CancellationToken cancellationToken = default);
		Task<ChatSessionModel?> ToggleSessionVisibilityAsync(int sessionId, bool show, CancellationToken cancellationToken = default);
		Task<ChatAttachmentModel?> GetAttachmentAsync(int attachmentId, CancellationToken cancellationToken = default);
		Task<ChatAttachmentParsedModel> UploadAttachmentAsync(int messageId, string fileName, string contentType, byte[] data, IProgressHandler progressHandler, CancellationToken cancellationToken = default);
		/// <summary>
		/// onStored is optional and nullable, so implementations must allow it to be absent.
		/// </summary>
		Task<ChatAttachmentParsedModel> UploadSessionAttachmentAsync(int sessionId, string fileName, string contentType, byte[] data, IProgressHandler progressHandler, Func<ChatAttachmentParsedModel, Task>? onStored = null, CancellationToken cancellationToken = default);
		Task<ChatToolCallModel?> GetToolCallResultAsync(string callId, CancellationToken cancellationToken = default);
		Task ShareSessionAsync(int sessionId, int indId, int mask, CancellationToken cancellationToken = default);
		Task UnshareSessionAsync(int linkId, CancellationToken cancellationToken = default);
		Task<List<DeploymentInfoModel>> GetDeploymentsAsync(CancellationToken cancellationToken = default);
		Task<List<AvailableToolModel>> GetAvailableToolsAsync(CancellationToken cancellationToken = default);
		Task<ChatCompletionResponse> CompleteChatAsync(ChatCompletionRequest request, CancellationToken cancellationToken = default);
		/// <summary>
		/// files may be null, so implementations must accept a missing list; the method returns a
		/// request rather than nothing.
		/// </summary>
		Task<ChatCompletionRequest> ProcessAttachmentsAsync(ChatCompletionRequest request, IList<ChatAttachmentUpload>? files, IProgressHandler progressHandler, CancellationToken cancellationToken = default);
		Task ContinueConversationAsync(ChatCompletionRequest request, IProgressHandler progressHandler, CancellationToken cancellationToken = default);
		/// <summary>
		/// Both conversation methods return a bare Task with no result, so nothing comes back
		/// through the return value.
		/// </summary>
		Task StreamConversationAsync(ChatCompletionRequest request, IProgressHandler progressHandler, CancellationToken cancellationToken = default);
		Task<ChatMessageFeedbackModel> SubmitFeedbackAsync(int messageId, ChatFeedbackRequest request, CancellationToken cancellationToken = default);
		Task<bool> AcceptActionAsync(int actionId, CancellationToken cancellationToken = default);
		Task<bool> RejectActionAsync(int actionId, CancellationToken cancellationToken = default);
		Task<List<ChatActionModel>> GetChatActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default);
	}
}

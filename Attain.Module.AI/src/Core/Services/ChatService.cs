/*
 * Exposes chat operations to controllers as a thin layer: each public method passes its arguments
 * to one of two injected helpers, unchanged and in the same order, and returns that helper's task
 * as it is. Session, attachment, tool, deployment, conversation and feedback calls go to the chat
 * utility. Accepting, rejecting and listing chat actions go to the action utility. The class keeps
 * no state beyond those two references, which the constructor stores before any call. It is
 * exported under both IChatService and ICoreService with a scoped dependency scope.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Services
{
	/// <summary>
	/// Chat for the controllers; hands every call to <see cref="IChatUtilityService"/>, and the chat
	/// actions to <see cref="IChatActionUtilityService"/>.
	/// </summary>
	[ServiceExport(typeof(IChatService), typeof(ICoreService), DependencyScope.Scoped)]
	[ServiceFilter]
	public class ChatService : AiCoreService, IChatService
	{
		/// <summary>
		/// Set once in the constructor and read by every method that is not an action call. There
		/// is no null check, so a null helper would surface as a NullReferenceException on the
		/// first forwarded call.
		/// </summary>
		private readonly IChatUtilityService _utility;
		/// <summary>
		/// Receives only the three action calls at the end of the class; the chat utility never
		/// sees them.
		/// </summary>
		private readonly IChatActionUtilityService _actions;

		/// <summary>
		/// coreDependencies goes to the AiCoreService base, while the two helpers come from
		/// dependency injection and are kept for the life of this instance.
		/// </summary>
		public ChatService(AiCoreDependencies coreDependencies, IChatUtilityService utility, IChatActionUtilityService actions) : base(coreDependencies)
		{
			_utility = utility;
			_actions = actions;
		}

		/// <summary>
		/// Methods are expression-bodied and return the helper's Task without awaiting it. A fault
		/// or cancellation therefore reaches the caller exactly as the helper produced it, and this
		/// class adds no handling of its own.
		/// </summary>
		public Task<ChatSessionModel?> GetSessionAsync(int sessionId, CancellationToken cancellationToken = default) => _utility.GetSessionAsync(sessionId, cancellationToken);

		/// <summary>
		/// The three GetLatestSessionAsync overloads take the token with no default, so every
		/// caller must pass one. The overload is chosen by whether a GroundingScope and an id are
		/// supplied.
		/// </summary>
		public Task<ChatSessionModel?> GetLatestSessionAsync(CancellationToken cancellationToken) => _utility.GetLatestSessionAsync(cancellationToken);

		public Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, CancellationToken cancellationToken) => _utility.GetLatestSessionAsync(scope, cancellationToken);

		public Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, int id, CancellationToken cancellationToken) => _utility.GetLatestSessionAsync(scope, id, cancellationToken);

		public Task<List<ChatSessionModel>> GetUserSessionsAsync(int accountId, bool includeHidden = false, CancellationToken cancellationToken = default) => _utility.GetUserSessionsAsync(accountId, includeHidden, cancellationToken);

		public Task<ChatSessionModel> CreateSessionAsync(string title, int accountId, CancellationToken cancellationToken = default) => _utility.CreateSessionAsync(title, accountId, cancellationToken);

		public Task<ChatSessionModel?> UpdateSessionTitleAsync(string title, int sessionId, CancellationToken cancellationToken = default) => _utility.UpdateSessionTitleAsync(title, sessionId, cancellationToken);

		public Task DeleteSessionAsync(int sessionId, CancellationToken cancellationToken = default) => _utility.DeleteSessionAsync(sessionId, cancellationToken);

		public Task<ChatSessionModel?> ToggleSessionVisibilityAsync(int sessionId, bool show, CancellationToken cancellationToken = default) => _utility.ToggleSessionVisibilityAsync(sessionId, show, cancellationToken);

		public Task<ChatAttachmentModel?> GetAttachmentAsync(int attachmentId, CancellationToken cancellationToken = default) => _utility.GetAttachmentAsync(attachmentId, cancellationToken);

		public Task<ChatAttachmentParsedModel> UploadAttachmentAsync(int messageId, string fileName, string contentType, byte[] data, IProgressHandler progressHandler, CancellationToken cancellationToken = default) => _utility.UploadAttachmentAsync(messageId, fileName, contentType, data, progressHandler, cancellationToken);

		/// <summary>
		/// onStored sits before the token and defaults to null, so a caller that passes a token by
		/// position must also supply onStored. The callback is handed on unchanged, and this class
		/// never invokes it.
		/// </summary>
		public Task<ChatAttachmentParsedModel> UploadSessionAttachmentAsync(int sessionId, string fileName, string contentType, byte[] data, IProgressHandler progressHandler, Func<ChatAttachmentParsedModel, Task>? onStored = null, CancellationToken cancellationToken = default) => _utility.UploadSessionAttachmentAsync(sessionId, fileName, contentType, data, progressHandler, onStored, cancellationToken);

		public Task<ChatToolCallModel?> GetToolCallResultAsync(string callId, CancellationToken cancellationToken = default) => _utility.GetToolCallResultAsync(callId, cancellationToken);

		/// <summary>
		/// indId and mask are forwarded as plain ints with no validation here.
		/// </summary>
		public Task ShareSessionAsync(int sessionId, int indId, int mask, CancellationToken cancellationToken = default) => _utility.ShareSessionAsync(sessionId, indId, mask, cancellationToken);

		public Task UnshareSessionAsync(int linkId, CancellationToken cancellationToken = default) => _utility.UnshareSessionAsync(linkId, cancellationToken);

		public Task<List<DeploymentInfoModel>> GetDeploymentsAsync(CancellationToken cancellationToken = default) => _utility.GetDeploymentsAsync(cancellationToken);

		public Task<List<AvailableToolModel>> GetAvailableToolsAsync(CancellationToken cancellationToken = default) => _utility.GetAvailableToolsAsync(cancellationToken);

		public Task<ChatCompletionResponse> CompleteChatAsync(ChatCompletionRequest request, CancellationToken cancellationToken = default) => _utility.CompleteChatAsync(request, cancellationToken);

		public Task<ChatCompletionRequest> ProcessAttachmentsAsync(ChatCompletionRequest request, IList<ChatAttachmentUpload>? files, IProgressHandler progressHandler, CancellationToken cancellationToken = default) => _utility.ProcessAttachmentsAsync(request, files, progressHandler, cancellationToken);

		public Task ContinueConversationAsync(ChatCompletionRequest request, IProgressHandler progressHandler, CancellationToken cancellationToken = default) => _utility.ContinueConversationAsync(request, progressHandler, cancellationToken);

		public Task StreamConversationAsync(ChatCompletionRequest request, IProgressHandler progressHandler, CancellationToken cancellationToken = default) => _utility.StreamConversationAsync(request, progressHandler, cancellationToken);

		public Task<ChatMessageFeedbackModel> SubmitFeedbackAsync(int messageId, ChatFeedbackRequest request, CancellationToken cancellationToken = default) => _utility.SubmitFeedbackAsync(messageId, request, cancellationToken);

		/// <summary>
		/// Action calls route to the separate action helper, and the bool result comes straight
		/// from it.
		/// </summary>
		public Task<bool> AcceptActionAsync(int actionId, CancellationToken cancellationToken = default) => _actions.AcceptActionAsync(actionId, cancellationToken);

		public Task<bool> RejectActionAsync(int actionId, CancellationToken cancellationToken = default) => _actions.RejectActionAsync(actionId, cancellationToken);

		public Task<List<ChatActionModel>> GetChatActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default) => _actions.GetChatActionsForSessionAsync(sessionId, cancellationToken);
	}
}

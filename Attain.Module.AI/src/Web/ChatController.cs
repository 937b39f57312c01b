/*
 * Exposes the AI chat features over HTTP, with most actions passing their route, query or body
 * values straight to the injected chat service and returning its result. The upload and
 * conversation actions buffer uploaded files into byte arrays and switch the response to a
 * text/event-stream. They then give the service a progress handler wrapped around a writer on the
 * response body, so the service's progress events reach the client as it works. The session upload
 * also pushes progress and file-card events to the realtime event hub for that session, and
 * reports attachment phases to the realtime monitor. In every streaming action, a failure writes
 * an error event to the open stream and is then rethrown.
 */
using Asp.Versioning;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Services;
using Attain.Api.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using Newtonsoft.Json;

namespace Attain.Module.AI.Web
{
    /// <summary>
    /// Every action needs an authenticated caller. The [controller] token resolves to "Chat", so
    /// routes sit under api/ai/v7/Chat/.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/ai/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class ChatController : AttainModuleController
    {
        /* c-tor declarations */

        private readonly IChatService _chatService;
        /// <summary>
        /// Used only by the session upload, to announce each attachment's Uploaded, Ready or Failed
        /// phase for a session.
        /// </summary>
        private readonly IRealtimeSessionMonitor _realtimeMonitor;
        /// <summary>
        /// Used only by the session upload, to publish progress and file-card events to everyone
        /// listening on a session id.
        /// </summary>
        private readonly IRealtimeSessionEventHub _realtimeEventHub;

        /// <summary>
        /// The core dependencies are passed to the base module controller; the other three services
        /// are kept for the actions below.
        /// </summary>
        public ChatController(IChatService chatService, IRealtimeSessionMonitor realtimeMonitor, IRealtimeSessionEventHub realtimeEventHub, CoreModuleDependencies coreDependencies) : base(coreDependencies)
        {
            _chatService = chatService;
            _realtimeMonitor = realtimeMonitor;
            _realtimeEventHub = realtimeEventHub;
        }

        /* controller actions */

        [HttpPost("chat")]
        [LogException("submit chat completion request")]
        public async Task<ChatCompletionResponse> Chat([FromBody] ChatCompletionRequest request, CancellationToken cancellationToken)
        {
            // Returns the whole completion as one response, unlike Converse and Stream, which
            // write events to the response as they go.
            return await _chatService.CompleteChatAsync(request, cancellationToken);
        }

        /// <summary>
        /// Attaches a file to an existing message and streams upload progress back as server-sent
        /// events.
        /// </summary>
        [HttpPost("attachment/upload/{messageId}")]
        [LogException("upload chat attachment")]
        public async Task<ActionResult> UploadAttachment(int messageId, CancellationToken cancellationToken)
        {
            // Only the first file in the form is used; any further files are ignored.
            var form = await Request.ReadFormAsync(cancellationToken);
            var file = form.Files.Count > 0 ? form.Files[0] : null;

            // This check runs before any header or body write, so the 400 is still a normal
            // response.
            if (file is null || file.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            // The whole file is read into memory, and the byte array is what the service receives.
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms, cancellationToken);
            var data = ms.ToArray();

            // Headers must be set before the first write to the body. X-Accel-Buffering "no" asks
            // a buffering reverse proxy to pass each event through at once.
            Response.Headers.CacheControl = "no-cache";
            Response.Headers.Connection = "keep-alive";
            Response.Headers["X-Accel-Buffering"] = "no";
            Response.ContentType = "text/event-stream";

            // leaveOpen keeps Response.Body open when the writer is disposed, because the
            // framework still owns that stream.
            await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);
            var progressHandler = new ProgressHandler(writer);

            try
            {
                await _chatService.UploadAttachmentAsync(messageId, file.FileName, file.ContentType, data, progressHandler, cancellationToken);
            }
            catch (Exception ex)
            {
                // By now the stream headers may already be sent, so the failure is reported as an
                // event in the stream before the exception is rethrown.
                await progressHandler.ReportProgressAsync("error", "Attachment upload failed: " + ex.Message, null);
                throw;
            }

            // The body has already been written through the progress handler, so no further result
            // content is produced.
            return new EmptyResult();
        }

        /// <summary>
        /// Uploads a file into a chat session, streaming progress to this caller and mirroring it
        /// to the session's realtime listeners.
        /// </summary>
        [HttpPost("attachment/upload/session/{sessionId}")]
        [LogException("upload chat attachment to session '{sessionId}'")]
        public async Task<ActionResult> UploadSessionAttachment(int sessionId, CancellationToken cancellationToken)
        {
            var form = await Request.ReadFormAsync(cancellationToken);
            var file = form.Files.Count > 0 ? form.Files[0] : null;

            if (file is null || file.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            using var ms = new MemoryStream();
            await file.CopyToAsync(ms, cancellationToken);
            var data = ms.ToArray();

            Response.Headers.CacheControl = "no-cache";
            Response.Headers.Connection = "keep-alive";
            Response.Headers["X-Accel-Buffering"] = "no";
            Response.ContentType = "text/event-stream";

            await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);
            // The relay wraps the same stream handler and is given a callback that publishes each
            // event as "attachment.progress" on this session's hub channel.
            var progressHandler = new AttachmentProgressRelay(new ProgressHandler(writer), evt =>
            {
                _realtimeEventHub.Publish(sessionId, "attachment.progress", evt);
            });

            try
            {
                // The service calls the bind callback once it has a message and attachment id for
                // the file. It returns the parsed attachment model when it finishes.
                var stored = await _chatService.UploadSessionAttachmentAsync(
                    sessionId,
                    file.FileName,
                    file.ContentType,
                    data,
                    progressHandler,
                    bind =>
                    {
                        // Binding records the ids on the relay. The catch block below reads them,
                        // so a Failed announcement can name the attachment.
                        progressHandler.Bind(bind.MessageId, bind.Id, bind.FileName);
                        // An unparsed file card is published as soon as the file is bound, so
                        // session viewers see it before parsing finishes.
                        _realtimeEventHub.Publish(sessionId, "message.final", BuildFileCardEvent(bind, parsed: false));
                        _realtimeMonitor.TryAnnounceAttachment(sessionId, bind.Id, bind.FileName, AttachmentAnnouncementPhase.Uploaded);
                        return Task.CompletedTask;
                    },
                    cancellationToken);

                // The same "message.final" event is sent again with parsed true, now carrying the
                // token and image counts.
                _realtimeEventHub.Publish(sessionId, "message.final", BuildFileCardEvent(stored, parsed: true));
                _realtimeMonitor.TryAnnounceAttachment(sessionId, stored.Id, stored.FileName, AttachmentAnnouncementPhase.Ready);
            }
            catch (Exception ex)
            {
                await progressHandler.ReportProgressAsync("error", "Attachment upload failed: " + ex.Message, null);
                // A Failed phase is announced only after binding, because before that no
                // attachment id exists to name.
                if (progressHandler.IsBound)
                    _realtimeMonitor.TryAnnounceAttachment(sessionId, progressHandler.AttachmentId!.Value, progressHandler.FileName, AttachmentAnnouncementPhase.Failed);
                throw;
            }

            return new EmptyResult();
        }

        /// <summary>
        /// Shapes an attachment as a user message with empty text, no tool calls and one file
        /// entry. When parsed is false, tokenCount and extractedImageCount are sent as null
        /// whatever the model holds, so a card with TokenCount 1200 shows no count until the parsed
        /// card arrives.
        /// </summary>
        private static object BuildFileCardEvent(ChatAttachmentParsedModel attachment, bool parsed)
            => new
            {
                type = "user",
                value = string.Empty,
                messageId = attachment.MessageId,
                toolCalls = Array.Empty<object>(),
                files = new[]
                {
                    new
                    {
                        id = attachment.Id,
                        fileName = attachment.FileName,
                        contentType = attachment.ContentType,
                        size = attachment.Size,
                        parsed = parsed,
                        tokenCount = parsed ? attachment.TokenCount : null,
                        extractedImageCount = parsed ? attachment.ExtractedImageCount : null
                    }
                }
            };

        /// <summary>
        /// Takes no user or scope argument; which session counts as latest is decided inside the
        /// service.
        /// </summary>
        [HttpGet("latest")]
        [LogException("get latest chat session")]
        public async Task<ChatSessionModel?> GetLatestSession(CancellationToken cancellationToken)
        {
            return await _chatService.GetLatestSessionAsync(cancellationToken);
        }

        /// <summary>
        /// The scope segment binds to the GroundingScope enum.
        /// </summary>
        [HttpGet("latest/{scope}")]
        [LogException("get latest chat session for scope '{scope}'")]
        public async Task<ChatSessionModel?> GetLatestSessionFor(
            GroundingScope scope, CancellationToken cancellationToken)
        {
            return await _chatService.GetLatestSessionAsync(scope, cancellationToken);
        }

        /// <summary>
        /// The literal "workspace" segment outranks the {scope} parameter in routing, so
        /// latest/workspace/5 reaches this overload with workspace id 5.
        /// </summary>
        [HttpGet("latest/workspace/{workspaceId}")]
        [LogException("get latest chat session for workspace #{workspaceId}")]
        public async Task<ChatSessionModel?> GetLatestSessionFor(
            int workspaceId, CancellationToken cancellationToken)
        {
            return await _chatService.GetLatestSessionAsync(
                GroundingScope.Workspaces, workspaceId, cancellationToken);
        }

        [HttpGet("session/{sessionId}")]
        [LogException("get chat session")]
        public async Task<ChatSessionModel?> GetSession(int sessionId, CancellationToken cancellationToken)
        {
            return await _chatService.GetSessionAsync(sessionId, cancellationToken);
        }

        /// <summary>
        /// userId comes from the route and includeHidden from the query; the call is the same one
        /// GetHistory makes.
        /// </summary>
        [HttpGet("sessions/{userId}")]
        [LogException("get the available AI chat sessions for account #{userId}")]
        public async Task<List<ChatSessionModel>> GetUserSessions(int userId, bool includeHidden = false, CancellationToken cancellationToken = default)
        {
            return await _chatService.GetUserSessionsAsync(userId, includeHidden, cancellationToken);
        }

        /// <summary>
        /// Same result as GetUserSessions, but userId is read from the query string rather than the
        /// route.
        /// </summary>
        [HttpGet("history")]
        [LogException("get chat history")]
        public async Task<List<ChatSessionModel>> GetHistory(int userId, bool includeHidden = false, CancellationToken cancellationToken = default)
        {
            return await _chatService.GetUserSessionsAsync(userId, includeHidden, cancellationToken);
        }

        /// <summary>
        /// show is bound from the query string and passed through to set the session's visibility.
        /// </summary>
        [HttpPost("toggle/{sessionId}")]
        [LogException("toggle the visibility for chat session #{sessionId}")]
        public async Task<ChatSessionModel?> ToggleSessionVisibility(int sessionId, bool show, CancellationToken cancellationToken)
        {
            return await _chatService.ToggleSessionVisibilityAsync(sessionId, show, cancellationToken);
        }

        /// <summary>
        /// Because these are simple types on an API controller, title and userId bind from the
        /// query string, not from the body.
        /// </summary>
        [HttpPost("create")]
        [LogException("create chat session")]
        public async Task<ChatSessionModel> CreateSession(string title, int userId, CancellationToken cancellationToken)
        {
            return await _chatService.CreateSessionAsync(title, userId, cancellationToken);
        }

        /// <summary>
        /// Only Title is read from the body model; the session id comes from the route.
        /// </summary>
        [HttpPost("title/{id}")]
        [LogException("update chat session title")]
        public async Task<ChatSessionModel?> UpdateTitle(int id, [FromBody] ChatSessionModel model, CancellationToken cancellationToken)
        {
            return await _chatService.UpdateSessionTitleAsync(model.Title, id, cancellationToken);
        }

        /// <summary>
        /// Reachable by both GET and DELETE. The action returns true once the service call
        /// completes, and service exceptions propagate.
        /// </summary>
        [HttpGet("delete/{sessionId}")]
        [HttpDelete("delete/{sessionId}")]
        [LogException("delete chat session")]
        public async Task<bool> DeleteSession(int sessionId, CancellationToken cancellationToken)
        {
            await _chatService.DeleteSessionAsync(sessionId, cancellationToken);
            return true;
        }

        [HttpGet("tools")]
        [LogException("get available AI tools")]
        public async Task<List<AvailableToolModel>> GetAvailableTools(CancellationToken cancellationToken)
        {
            return await _chatService.GetAvailableToolsAsync(cancellationToken);
        }

        [HttpGet("deployments")]
        [LogException("get AI deployments")]
        public async Task<List<DeploymentInfoModel>> GetDeployments(CancellationToken cancellationToken)
        {
            return await _chatService.GetDeploymentsAsync(cancellationToken);
        }

        [NoAttainResponse]
        [HttpGet("file/{id}")]
        [LogException("get chat attachment")]
        public async Task<IActionResult> GetFile(int id, string? file, CancellationToken cancellationToken)
        {
            // A missing attachment gives a 404 problem response instead of an empty file.
            var attachment = await _chatService.GetAttachmentAsync(id, cancellationToken);

            if (attachment is null)
                return Problem(statusCode: 404, detail: "Attachment not found.");

            // An optional file query value overrides the stored name used for the download.
            var fileName = !string.IsNullOrWhiteSpace(file) ? file : attachment.FileName;

            // Null stored data is served as a zero-length file with the stored content type.
            return File(attachment.Data ?? Array.Empty<byte>(), attachment.ContentType, fileName);
        }

        [NoAttainResponse]
        [HttpGet("toolfile")]
        [HttpGet("toolfile/{callId}")]
        [LogException("get tool call file")]
        public async Task<IActionResult> GetToolCallFile(string callId, string? type, CancellationToken cancellationToken)
        {
            // With the bare "toolfile" route, callId binds from the query string instead of the
            // path.
            var toolCall = await _chatService.GetToolCallResultAsync(callId, cancellationToken);

            if (toolCall is null)
                return Problem(statusCode: 404, detail: "Tool call not found.");

            // The lowercased type picks the content type and also becomes the file extension. For
            // example, "CSV" gives text/csv and "search.csv" when FunctionName is "search", while
            // "xml" gives application/json with the extension ".xml".
            var format = string.IsNullOrWhiteSpace(type) ? "json" : type.ToLower();
            string contentType;
            switch (format)
            {
                case "csv":
                    contentType = "text/csv";
                    break;
                case "txt":
                    contentType = "text/plain";
                    break;
                default:
                    contentType = "application/json";
                    break;
            }
            var fileName = (toolCall.FunctionName ?? "tool_result") + "." + format;
            // The stored result text is encoded as UTF-8; a null result yields an empty file.
            var data = System.Text.Encoding.UTF8.GetBytes(toolCall.Result ?? string.Empty);

            return File(data, contentType, fileName);
        }

        /// <summary>
        /// indId and role come from the query string and are passed through unchanged.
        /// </summary>
        [HttpGet("share/{id}")]
        [LogException("share chat session")]
        public async Task<bool> Share(int id, int indId, int role, CancellationToken cancellationToken)
        {
            await _chatService.ShareSessionAsync(id, indId, role, cancellationToken);
            return true;
        }

        [HttpGet("unshare/{id}")]
        [LogException("unshare chat session")]
        public async Task<bool> Unshare(int id, CancellationToken cancellationToken)
        {
            await _chatService.UnshareSessionAsync(id, cancellationToken);
            return true;
        }

        /// <summary>
        /// Accepts either multipart form data, with a JSON "request" field plus optional files, or
        /// a raw JSON body.
        /// </summary>
        [HttpPost("converse")]
        [LogException("submit chat conversation")]
        public async Task<ActionResult> Converse(CancellationToken cancellationToken)
        {
            List<ChatAttachmentUpload>? attachments = null;

            ChatCompletionRequest? request;
            // The two input paths use different serializers: the form field is parsed with
            // Newtonsoft.Json, and the raw body with System.Text.Json web defaults, which match
            // property names case-insensitively.
            if (Request.HasFormContentType)
            {
                var form = await Request.ReadFormAsync(cancellationToken);

                var payload = form["request"].ToString();
                // All validation happens before the response switches to an event stream, so these
                // failures still return an ordinary validation problem.
                if (string.IsNullOrWhiteSpace(payload))
                {
                    ModelState.AddModelError("request", "A 'request' form field with the chat completion JSON payload is required.");
                    return ValidationProblem(ModelState);
                }

                // A payload of the JSON literal null deserializes to null and is rejected just
                // below.
                request = JsonConvert.DeserializeObject<ChatCompletionRequest>(payload);
                if (request is null)
                {
                    ModelState.AddModelError("request", "Failed to deserialize the chat completion request.");
                    return ValidationProblem(ModelState);
                }

                // Every uploaded file is buffered, unlike the upload actions, which keep only the
                // first.
                if (form.Files.Count > 0)
                {
                    attachments = new List<ChatAttachmentUpload>(form.Files.Count);
                    foreach (var file in form.Files)
                    {
                        using var ms = new MemoryStream();
                        await file.CopyToAsync(ms, cancellationToken);
                        attachments.Add(new ChatAttachmentUpload
                        {
                            FileName = file.FileName,
                            ContentType = file.ContentType,
                            Data = ms.ToArray()
                        });
                    }
                }
            }
            else
            {
                request = await System.Text.Json.JsonSerializer.DeserializeAsync<ChatCompletionRequest>(Request.Body, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web), cancellationToken);
                if (request is null)
                {
                    ModelState.AddModelError("request", "Chat completion request payload is required.");
                    return ValidationProblem(ModelState);
                }
            }

            Response.Headers.CacheControl = "no-cache";
            Response.Headers.Connection = "keep-alive";
            Response.Headers["X-Accel-Buffering"] = "no";
            Response.ContentType = "text/event-stream";

            await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);
            var progressHandler = new ProgressHandler(writer);

            try
            {
                // Attachments are processed before the conversation call, and the request the
                // service returns replaces the original one.
                if (attachments is not null && attachments.Count > 0)
                {
                    request = await _chatService.ProcessAttachmentsAsync(request, attachments, progressHandler, cancellationToken);
                }

                await _chatService.ContinueConversationAsync(request, progressHandler, cancellationToken);
            }
            catch (Exception ex)
            {
                // The exception detail is not written to the client; only a generic message is
                // streamed, unlike the upload actions, which include ex.Message.
                _ = ex;
                await progressHandler.ReportProgressAsync("error", "Unable to complete the chat response.", null);
                throw;
            }

            return new EmptyResult();
        }

        /// <summary>
        /// Matches Converse in parsing, validation, headers and error handling; only the final
        /// service call differs.
        /// </summary>
        [HttpPost("stream")]
        [LogException("submit chat stream conversation")]
        public async Task<ActionResult> Stream(CancellationToken cancellationToken)
        {
            List<ChatAttachmentUpload>? attachments = null;

            ChatCompletionRequest? request;
            if (Request.HasFormContentType)
            {
                var form = await Request.ReadFormAsync(cancellationToken);

                var payload = form["request"].ToString();
                if (string.IsNullOrWhiteSpace(payload))
                {
                    ModelState.AddModelError("request", "A 'request' form field with the chat completion JSON payload is required.");
                    return ValidationProblem(ModelState);
                }

                request = JsonConvert.DeserializeObject<ChatCompletionRequest>(payload);

                if (request is null)
                {
                    ModelState.AddModelError("request", "Failed to deserialize the chat completion request.");
                    return ValidationProblem(ModelState);
                }

                if (form.Files.Count > 0)
                {
                    attachments = new List<ChatAttachmentUpload>(form.Files.Count);
                    foreach (var file in form.Files)
                    {
                        using var ms = new MemoryStream();
                        await file.CopyToAsync(ms, cancellationToken);
                        attachments.Add(new ChatAttachmentUpload
                        {
                            FileName = file.FileName,
                            ContentType = file.ContentType,
                            Data = ms.ToArray()
                        });
                    }
                }
            }
            else
            {
                request = await System.Text.Json.JsonSerializer.DeserializeAsync<ChatCompletionRequest>(Request.Body, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web), cancellationToken);
                if (request is null)
                {
                    ModelState.AddModelError("request", "Chat completion request payload is required.");
                    return ValidationProblem(ModelState);
                }
            }

            Response.Headers.CacheControl = "no-cache";
            Response.Headers.Connection = "keep-alive";
            Response.Headers["X-Accel-Buffering"] = "no";
            Response.ContentType = "text/event-stream";

            await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);
            var progressHandler = new ProgressHandler(writer);

            try
            {
                if (attachments is not null && attachments.Count > 0)
                {
                    request = await _chatService.ProcessAttachmentsAsync(request, attachments, progressHandler, cancellationToken);
                }

                // Writes the conversation reply through the same progress handler that carried the
                // attachment progress.
                await _chatService.StreamConversationAsync(request, progressHandler, cancellationToken);
            }
            catch (Exception ex)
            {
                _ = ex;
                await progressHandler.ReportProgressAsync("error", "Unable to complete the chat response.", null);
                throw;
            }

            return new EmptyResult();
        }

        [HttpPost("feedback/{messageId}")]
        [LogException("submit feedback on chat message #{messageId}")]
        public async Task<ChatMessageFeedbackModel> SubmitFeedback(int messageId, [FromBody] ChatFeedbackRequest request, CancellationToken cancellationToken)
        {
            // The message id comes from the route and the feedback details from the JSON body.
            return await _chatService.SubmitFeedbackAsync(messageId, request, cancellationToken);
        }

        [HttpPost("action/accept/{actionId}")]
        [LogException("accept chat action #{actionId}")]
        public async Task<bool> ChatActionAcceptRecord(int actionId, CancellationToken cancellationToken)
        {
            // Returns the service's boolean result directly.
            return await _chatService.AcceptActionAsync(actionId, cancellationToken);
        }

        [HttpPost("action/reject/{actionId}")]
        [LogException("reject chat action #{actionId}")]
        public async Task<bool> ChatActionRejectRecord(int actionId, CancellationToken cancellationToken)
        {
            // Returns the service's boolean result directly.
            return await _chatService.RejectActionAsync(actionId, cancellationToken);
        }

        [HttpPost("actions/{sessionId}")]
        [LogException("get chat actions for session #{sessionId}")]
        public async Task<List<ChatActionModel>> GetChatActionsForSession(int sessionId, CancellationToken cancellationToken)
        {
            // Reads a session's actions, yet the route is mapped to POST, so clients must send a
            // POST to fetch them.
            return await _chatService.GetChatActionsForSessionAsync(sessionId, cancellationToken);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Module.AI.Contract;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// Shared base of the chat tools: holds the log and the grounding the chat surface copies onto the
/// tool before each call, and runs <see cref="OnExecuteAsync"/> under a result ceiling so one
/// oversized result cannot fill the model's context. Tools whose result is handed to the user as a
/// whole (generated maps) opt out through <see cref="ExemptFromResultCeiling"/>.
/// </summary>
public abstract class ChatToolBase : IChatTool
{
    /// <summary>Largest result, in characters, returned to the model.</summary>
    protected const int ResultCeiling = 100_000;

    protected ChatToolBase(ILog log)
    {
        Log = log;
    }

    protected ILog Log { get; }

    public abstract string Name { get; }
    public abstract string Description { get; }
    public virtual bool AdminOnly => false;
    public virtual bool AvailableInRealtime => true;
    public virtual ChatToolMode Mode => ChatToolMode.Any;

    public int? SessionId { get; set; }
    public int[] GroundingSourceIds { get; set; }
    public int[] GroundingChatAttachmentIds { get; set; }
    public int[] GroundingAttainAttachmentIds { get; set; }
    public int? GroundingWorkspaceId { get; set; }
    public bool GeneralKnowledgeAllowed { get; set; } = true;

    /// <summary>Whether the result may exceed <see cref="ResultCeiling"/>.</summary>
    protected virtual bool ExemptFromResultCeiling => false;

    /// <summary>Told to the model when a result is over the ceiling even with one item.</summary>
    protected virtual string OversizedItemHint => "Ask for less: narrow the filters or request fewer items.";

    /// <summary>Told to the model when only the first items of an envelope fit under the ceiling.</summary>
    protected virtual string PartialResultPagingHint(int nextSkip) =>
        $"Only part of the result fits; to get the rest, call this tool again with skip {nextSkip}.";

    public abstract object GetParametersSchema();

    /// <summary>
    /// The shared result envelope: the page of items under "results", and under "metadata" the
    /// record type, the total available, the page's skip and count, whether more remain (with the
    /// skip of the next page) and an optional message for the model.
    /// </summary>
    protected static string SerializeEnvelope<T>(IEnumerable<T> items, string recordTypeName, int totalAvailable, int skip, string message = null)
    {
        var list = items?.ToList() ?? new List<T>();
        bool truncated = skip + list.Count < totalAvailable;
        var metadata = new Dictionary<string, object>
        {
            ["format"] = recordTypeName,
            ["totalAvailable"] = totalAvailable,
            ["returned"] = list.Count,
            ["skip"] = skip,
            ["truncated"] = truncated,
            ["nextSkip"] = truncated ? skip + list.Count : null,
        };
        if (!string.IsNullOrEmpty(message))
            metadata["message"] = message;
        return JsonConvert.SerializeObject(new { results = list, metadata });
    }

    /// <summary>
    /// Holds a model-supplied workspace id to the conversation's grant: only the granted workspace
    /// or production (0) may be read; any other id is a violation, never silently rewritten.
    /// </summary>
    protected (string Violation, int EffectiveWorkspaceId) ClampWorkspace(int requestedWorkspaceId)
    {
        int granted = GroundingWorkspaceId ?? 0;
        if (requestedWorkspaceId == 0 || requestedWorkspaceId == granted)
            return (null, requestedWorkspaceId);
        return ($"Workspace {requestedWorkspaceId} is not available in this conversation; use {granted}" +
                (granted != 0 ? " or 0 (production)." : " (production)."), granted);
    }

    /// <summary>
    /// Holds a model-supplied Attain (record) attachment id to the conversation's grant: when the
    /// turn names its Attain attachments, only those may be read; the violation text, else null.
    /// </summary>
    protected string ClampMelritiaAttachment(int attachmentId)
    {
        if (GroundingAttainAttachmentIds == null || GroundingAttainAttachmentIds.Contains(attachmentId))
            return null;
        return $"Attachment {attachmentId} is not in this conversation's context; use one of: {string.Join(", ", GroundingAttainAttachmentIds)}.";
    }

    /// <summary>
    /// Reads a Markdown text (prompt template or section) embedded in this assembly as
    /// <c>{name}.md</c>, whatever folder it is embedded from.
    /// </summary>
    public static string ReadMarkdownResource(string name)
    {
        var assembly = typeof(ChatToolBase).Assembly;
        string resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("." + name + ".md", StringComparison.OrdinalIgnoreCase));
        if (resourceName == null)
            throw new FileNotFoundException($"Embedded Markdown resource '{name}.md' was not found in {assembly.GetName().Name}.");
        using var stream = assembly.GetManifestResourceStream(resourceName);
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>Quotes a CSV field when it holds a comma, quote or line break (quotes doubled).</summary>
    protected static string EscapeCsvValue(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value ?? string.Empty;
        if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            return value;
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    public abstract Task<string> OnExecuteAsync(string arguments);

    public async Task<string> ExecuteAsync(string arguments)
    {
        string result = await OnExecuteAsync(arguments);
        if (!ExemptFromResultCeiling && result != null && result.Length > ResultCeiling)
        {
            Log?.Warning($"{Name}: result of {result.Length} characters is over the ceiling of {ResultCeiling}.");
            return TrimEnvelope(result) ?? JsonConvert.SerializeObject(new
            {
                error = $"The result is too large ({result.Length} characters, limit {ResultCeiling}).",
                hint = OversizedItemHint
            });
        }
        return result;
    }

    /// <summary>
    /// For a result in the shared envelope, keeps the leading items that fit under the ceiling and
    /// marks the page truncated with the paging hint; null when the result is no envelope or not
    /// even its first item fits.
    /// </summary>
    private string TrimEnvelope(string result)
    {
        Newtonsoft.Json.Linq.JObject envelope;
        try { envelope = Newtonsoft.Json.Linq.JObject.Parse(result); }
        catch (JsonException) { return null; }
        if (envelope["results"] is not Newtonsoft.Json.Linq.JArray items || envelope["metadata"] is not Newtonsoft.Json.Linq.JObject metadata)
            return null;

        int skip = metadata.Value<int?>("skip") ?? 0;
        while (items.Count > 0)
        {
            items.RemoveAt(items.Count - 1);
            if (items.Count == 0)
                return null;
            int nextSkip = skip + items.Count;
            metadata["returned"] = items.Count;
            metadata["truncated"] = true;
            metadata["nextSkip"] = nextSkip;
            metadata["message"] = PartialResultPagingHint(nextSkip);
            string trimmed = envelope.ToString(Formatting.None);
            if (trimmed.Length <= ResultCeiling)
                return trimmed;
        }
        return null;
    }
}

using Attain.Module.AI.Contract.Models;
using OpenAI.Chat;
using System.Linq;
using System.Text;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Turns the per-turn UI context payload — the described active view and focused
/// item a frontend sends with a chat send — into a note that is inserted into the
/// message list this turn only. The system prompt is not re-written, and nothing is
/// persisted into the conversation, keeping the history cacheable and the roster of
/// what the user was actually looking at honest.
/// </summary>
public static class UiContextComposer
{
    private const int MaxFieldLength = 200;
    private const int MaxItems = 100;

    /// <summary>
    /// Builds the note text from a UI context. Returns <c>null</c> when the context
    /// carries nothing worth telling the model (no view, item or focused entity).
    /// </summary>
    public static string BuildNote(UiContextModel? context, string? intro = null)
    {
        if (context is null)
        {
            return null;
        }

        string view = Clean(context.View);
        string layout = Clean(context.Layout);
        string favorite = Clean(context.FilterFavorite);
        string entityId = Clean(context.EntityId);
        string entityName = Clean(context.EntityName);
        string entityDetail = Clean(context.EntityDetail);
        string entityType = EntityTypeLabel(Clean(context.EntityType));
        string panel = Clean(context.PanelTitle);
        List<UiContextItemModel> items = context.Items?.Take(MaxItems).ToList();
        List<UiContextNamedItemModel> sources = context.Sources?.Take(MaxItems).ToList();
        List<UiContextNamedItemModel> attachments = context.Attachments?.Take(MaxItems).ToList();

        bool hasView = view is not null || layout is not null;
        bool hasEntity = entityName is not null || entityId is not null;
        bool hasItems = items is { Count: > 0 };
        bool hasSources = sources is { Count: > 0 };
        bool hasAttachments = attachments is { Count: > 0 };

        if (!hasView && !hasEntity && !hasItems && !hasSources && !hasAttachments && panel is null && context.GeneralAi && !context.AllAttain)
        {
            return null;
        }

        StringBuilder sb = new();
        sb.AppendLine("## Current UI Context");
        sb.AppendLine();
        sb.AppendLine(intro ?? "Ephemeral note for this turn only: it describes what the user is looking at in the Attain application right now, and which context the user has enabled for you.");
        sb.Append("- General knowledge: ").AppendLine(context.GeneralAi ? "ON" : "OFF");
        if (context.AllAttain)
        {
            sb.AppendLine("- Whole-workspace context is enabled: everything the user can access in the workspace is in scope, not only what is on screen.");
        }

        if (hasView)
        {
            sb.Append("- Active view: ").Append(view ?? "(unknown)");
            if (layout is not null)
            {
                sb.Append(" — ").Append(layout).Append(" layout");
            }
            if (context.ItemCount is >= 1)
            {
                sb.Append(", showing ").Append(context.ItemCount).Append(context.ItemCount == 1 ? " item" : " items");
            }
            if (favorite is not null)
            {
                sb.Append(", filtered by \"").Append(favorite).Append('"');
            }
            sb.AppendLine();
        }

        if (hasItems)
        {
            sb.AppendLine("- Items visible to the user right now (use these ids with the tools):");
            foreach (UiContextItemModel item in items!)
            {
                sb.Append("  - [id ").Append(item.Id).Append("] \"").Append(Clean(item.Title) ?? "(untitled)").Append('"');
                string status = Clean(item.Status);
                string owner = Clean(item.Owners);
                string endDate = Clean(item.EndDate);
                if (status is not null)
                {
                    sb.Append(" — ").Append(status);
                }
                if (owner is not null)
                {
                    sb.Append("; owner ").Append(owner);
                }
                if (endDate is not null)
                {
                    sb.Append("; due ").Append(FormatDate(endDate));
                }
                if (item.Complete is not null)
                {
                    sb.Append("; ").Append(item.Complete).Append("% complete");
                }
                sb.AppendLine();
            }
            if (context.Items.Count > MaxItems)
            {
                sb.Append("  (").Append(context.Items.Count - MaxItems).AppendLine(" more not listed)");
            }
        }

        if (!hasView && !hasItems)
        {
            sb.AppendLine("- The user's active view and its item list are NOT in your shared context right now — either no list view is open, or the user has excluded it. Do not say which view the user is on, what is on their screen, or how many items their list holds — not even from earlier in this conversation, where it may have been shared and has since been withdrawn. If asked, say it is not in your current context, and offer to look the data up with the tools instead.");
        }
        else if (!hasItems)
        {
            sb.AppendLine("- The items on the user's screen are NOT in your shared context — the user has excluded the list. Do not list them or state how many there are, not even from earlier in this conversation; look the data up with the tools if the user asks.");
        }

        if (hasEntity)
        {
            sb.Append("- Focused item: ");
            sb.Append(entityName is not null ? '"' + entityName + '"' : "(unnamed)");
            if (entityType is not null || entityId is not null)
            {
                sb.Append(" (");
                if (entityType is not null)
                {
                    sb.Append(entityType);
                }
                if (entityType is not null && entityId is not null)
                {
                    sb.Append(", ");
                }
                if (entityId is not null)
                {
                    sb.Append("id ").Append(entityId);
                }
                sb.Append(')');
            }
            if (entityDetail is not null)
            {
                sb.Append(" — open in ").Append(entityDetail);
            }
            sb.AppendLine();
        }

        if (panel is not null)
        {
            sb.Append("- Open panel: \"").Append(panel).Append('"');
            sb.Append(hasEntity
                ? " — a panel opened on top of the focused item (a detail, create, update or link surface the user is interacting with right now)"
                : " — a detail-level panel the user is interacting with right now");
            sb.AppendLine();
        }

        if (!hasEntity && panel is null)
        {
            sb.AppendLine("- No focused item or open panel is in your shared context right now — either none is open, or the user has excluded it from your context. Do not claim to see one.");
        }

        if (hasSources)
        {
            sb.Append("- Sources in scope — grounding documents the user checked in the Context panel: ");
            sb.Append(string.Join(", ", sources!.Select(NamedLabel)));
            sb.AppendLine(". When the user says \"the source\" they most likely mean one of these.");
        }

        if (hasAttachments)
        {
            sb.Append("- Attachments in scope — files the user checked in the Context panel: ");
            sb.Append(string.Join(", ", attachments!.Select(AttachmentLabel)));
            sb.AppendLine(". Chat and Attain attachments have INDEPENDENT ids — use exactly the tool each label names.");
        }

        sb.AppendLine();
        sb.Append("When the user says \"this\", \"it\" or asks without naming a record, they most likely mean the focused item; prefer the matching tools with the given id, honoring the usual access controls.");

        if (panel is not null)
        {
            sb.Append(" With a panel open, the user may also mean what that panel shows or edits.");
        }

        sb.AppendLine(" If the user explicitly names something else, the user's words win over this note.");

        return sb.ToString();
    }

    /// <summary>
    /// Inserts the UI context note into a chat message list for this turn only. A
    /// trailing user message (the fresh turn) gets the note system message just
    /// before it, so the model reads the context right before the ask; otherwise it
    /// is appended. Does nothing for an empty or null context.
    /// </summary>
    public static void InsertNote(List<ChatMessage> messages, UiContextModel? context)
    {
        ArgumentNullException.ThrowIfNull(messages);

        string note = BuildNote(context);
        if (note is null || messages.Count == 0)
        {
            return;
        }

        SystemChatMessage systemMessage = ChatMessage.CreateSystemMessage(note);
        if (messages[messages.Count - 1] is UserChatMessage)
        {
            messages.Insert(messages.Count - 1, systemMessage);
        }
        else
        {
            messages.Add(systemMessage);
        }
    }

    // A grounding entry the user has enabled, with the id a model would pass to
    // `fetch_source` or its attachment tool.
    private static string NamedLabel(UiContextNamedItemModel item)
    {
        string title = Clean(item.Title) ?? "(untitled)";
        return item.Id is { } id ? $"\"{title}\" (id {id})" : $"\"{title}\"";
    }

    // An attachment names its own tool. Ids are INDEPENDENT per origin — an Attain
    // record attachment and a chat attachment answer to DIFFERENT tools — so stating
    // the kind here is what keeps a model from feeding one origin's id to the other.
    private static string AttachmentLabel(UiContextNamedItemModel item)
    {
        string title = Clean(item.Title) ?? "(untitled)";
        return item.Kind switch
        {
            "attain" when item.Id is { } id => $"\"{title}\" (Attain record attachment id {id} — read it with search_in_attain_attachment)",
            "chat" when item.Id is { } id => $"\"{title}\" (chat attachment id {id} — read it with search_in_attachment)",
            _ => item.Id is { } ? NamedLabel(item) : $"\"{title}\" (pending upload — content not yet readable)",
        };
    }

    private static string Clean(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        string collapsed = string.Join(' ', value.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries));
        return collapsed.Length > MaxFieldLength ? collapsed[..MaxFieldLength] : collapsed;
    }

    private static string FormatDate(string value)
    {
        return System.DateTime.TryParse(value, out System.DateTime date) ? date.ToString("yyyy-MM-dd") : value;
    }

    private static string EntityTypeLabel(string type)
    {
        return type switch
        {
            "ach" => "achievement",
            "ind" => "individual",
            "org" => "organization",
            _ => type
        };
    }
}

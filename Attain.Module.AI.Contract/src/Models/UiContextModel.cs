namespace Attain.Module.AI.Contract.Models;

/// <summary>
/// A snapped, bounded description of the records the user is currently looking at
/// in the UI. The AttainAI panel and the realtime voice session each snapshot
/// one and ride it with the request / session; the server renders it into that
/// conversation's system prompt as READ-ONLY awareness of what the user is
/// looking at.
///
/// Deliberately content-free: status + identity + dates, never prose or
/// document text.
/// </summary>
public class UiContextModel
{
    /// <summary>
    /// The user is viewing their WHOLE account rather than one record surface.
    /// When true <see cref="Items"/> is the account's flat register inventory.
    /// </summary>
    public bool AllAttain { get; set; }

    /// <summary>Surface the user is on: records | table | grid | kanban | gantt | analytics.</summary>
    public string View { get; set; }

    /// <summary>Register the user is working in right now: project | contract | portfolio | task | risk | cap | deliverable | indicator. Null when no register detail page is active (list pages, sources, AI workspace list, etc.).</summary>
    public string Layout { get; set; }

    /// <summary>Total rows the user's current view produces (after any active filters); null when the user isn't on a records register page.</summary>
    public int? ItemCount { get; set; }

    /// <summary>
    /// Active "Is a favorite" filter on the records list — when "Yes" the data
    /// above is already narrowed to the starred subset; "No" is the inverse;
    /// null means off.
    /// </summary>
    public string FilterFavorite { get; set; }

    /// <summary>Items currently rendered, capped by the client to the surface budget.</summary>
    public List<UiContextItemModel> Items { get; set; }

    // --- Generic entity context (non-records surfaces) -------------------

    /// <summary>
    /// Kind of entity detail the user is on when the record-shaped fields don't
    /// describe the page (e.g. "source"). Null for records surfaces, which keep using
    /// `View`/`Layout`.
    /// </summary>
    public string EntityType { get; set; }

    /// <summary>Stable id for the currently-rendered entity (e.g. source id).</summary>
    public string EntityId { get; set; }

    /// <summary>Display name for the entity (e.g. source file name).</summary>
    public string EntityName { get; set; }

    /// <summary>Free-form one-liner about the entity (dates, status, summary).</summary>
    public string EntityDetail { get; set; }

    /// <summary>Header title rendered above the panel — source name, analysis title, etc.</summary>
    public string PanelTitle { get; set; }

    // --- Cross-cutting context: user grounding + attachments ------------
    // Independent of the active page. Left null in contexts where they don't apply.

    /// <summary>User's granted source references.</summary>
    public List<UiContextNamedItemModel> Sources { get; set; }

    /// <summary>User's outside attachments (e.g. uploaded work product) on the current page, regardless of register type.</summary>
    public List<UiContextNamedItemModel> Attachments { get; set; }

    public bool GeneralAi { get; set; } = true;
}

/// <summary>
/// Inline source/attachment context. <see cref="Id"/> carries the stored id for UI
/// hydration; <see cref="Title"/> remains the display label.
/// </summary>
public class UiContextNamedItemModel
{
    public int? Id { get; set; }
    public string Title { get; set; }
    public string Kind { get; set; }
}

/// <summary>
/// Lightweight per-row snapshot — identity, status, ownership, dated scope and
/// user completion only.
/// </summary>
public class UiContextItemModel
{
    public int Id { get; set; }
    public string Title { get; set; }

    /// <summary>Record status label.</summary>
    public string Status { get; set; }

    /// <summary>Owners, comma-joined.</summary>
    public string Owners { get; set; }

    /// <summary>Dated-scope label.</summary>
    public string EndDate { get; set; }

    /// <summary>User completion 0-100.</summary>
    public int? Complete { get; set; }
}

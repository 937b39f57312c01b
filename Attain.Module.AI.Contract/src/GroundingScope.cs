namespace Attain.Module.AI.Contract;

/// <summary>
/// Chat-scope intent — one composer ladder from General upward, projected onto its
/// grounding axes. Absent flags mean no grounding on that axis; flags compose.
///
/// <para>0 is the <see cref="General"/> bottom; flag values 1/2/4 keep their meaning
/// so that bitwise expressions like <c>scope.HasFlag(Sources)</c> keep their semantics.</para>
/// </summary>
[Flags]
public enum GroundingScope
{
    /// <summary>No grounding — the ladder's inert bottom.</summary>
    General = 0,

    /// <summary>Source grounding.</summary>
    Sources = 1,

    /// <summary>Signal grounding.</summary>
    Signals = 2,

    /// <summary>Workspace grounding.</summary>
    Workspaces = 4,
}

/// <summary>
/// Maximum tool-family expansion allowed by the request.
/// </summary>
public enum GroundingMode
{
    ScopeOnly = 0,
    Extended = 1,
    Unlimited = 2,
}

/// <summary>
/// Evidence scope tag of a tool catalog entry — source-, signal-, and/or
/// workspace-grounding. Flag values alias <see cref="GroundingScope"/>'s axes
/// bitwise on purpose: 1/2/4. An entry is exposed when all of its flags are set
/// in the request scope.
/// </summary>
[Flags]
public enum ChatToolMode
{
    /// <summary>No axis required — allowed under every request scope.</summary>
    Any = 0,

    /// <summary>Source-grounding tools — Sources (1).</summary>
    SourcesOnly = 1,

    /// <summary>Signal-grounding tools — Signals (2).</summary>
    SignalsOnly = 2,

    /// <summary>Workspace-grounding tools — Workspaces (4).</summary>
    WorkspacesOnly = 4,
}

using System.Collections.Concurrent;

namespace Attain.Module.AI.Core.Help
{
    /// <summary>Discriminator for the typed organizer values the help taxonomy uses.</summary>
    public enum HelpKind
    {
        /// <summary>A built-in help article (<c>HelpArticle:&lt;id&gt;</c>).</summary>
        Article,

        /// <summary>A screen reference id (<c>Screen:&lt;key&gt;</c>).</summary>
        Screen,

        /// <summary>A control-level id (<c>Inline:&lt;HelpContentId&gt;</c>).</summary>
        Inline,

        /// <summary>An editorial cross-category grouping (union-only criterion).</summary>
        Editorial,

        /// <summary>A chapter of the help (a heading, with no page of its own to link to).</summary>
        Chapter,
    }
}

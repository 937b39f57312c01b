using System;

namespace Attain.Module.AI.Core.Query
{
    /// <summary>A dimension the engine can apply (value filter) and/or group by.</summary>
    public enum QueryDimensionKind
    {
        /// <summary>Achievement date, root-specific date property; supports range + compound granularity.</summary>
        Time,

        /// <summary>Owner — <c>CreatedByAccountId</c> for achievements, <c>AccountId</c> for individuals.</summary>
        Author,

        /// <summary>Target individual (achievements) / the individual row itself (individuals root).</summary>
        Individual,

        /// <summary>Achievement type.</summary>
        Type,

        /// <summary>Foundational-record assignment.</summary>
        Record,

        /// <summary>Task completion status.</summary>
        Status,

        /// <summary>Workspace.</summary>
        Workspace,

        /// <summary>Organization (resolved through the individual's workspace).</summary>
        Org,

        /// <summary>Linked-entity pair — grouping it emits <c>linkedEntityTypeId</c> + <c>linkedEntityId</c>.</summary>
        Link,

        /// <summary>Levels of Achievement clause.</summary>
        Level,

        /// <summary>Value range on its own — requires a fieldFilter to target the dynamic field.</summary>
        Range
    }
}

namespace Attain.Module.AI.Core.Query
{
    /// <summary>The queryable tables — both governed by Attain data security where the root reads from the DB.</summary>
    public enum QuerySecurityRoot
    {
        /// <summary>Achievement records (Attain DB), scoped by achievement / workspace / organization security.</summary>
        Achievements,

        /// <summary>Individuals (Attain DB), scoped by individual security.</summary>
        Individuals
    }
}

namespace Attain.Module.AI.Core.Query
{
    /// <summary>The output form a query asks for — mirrors the features' three provider request shapes.</summary>
    public enum QueryShape
    {
        /// <summary>A single number, or a per-dimension-value list when dimensions are set (chart-data shape).</summary>
        Scalar,

        /// <summary>Bucketed counts — one count per (time bucket × optional dimensions).</summary>
        Grouped,

        /// <summary>Paged rows with per-dimension keep/remove/mask policies.</summary>
        Listing
    }
}

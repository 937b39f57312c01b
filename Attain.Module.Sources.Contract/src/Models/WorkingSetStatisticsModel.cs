/*
 * Figures and limits around working sets: how many accepted sources have each summary level and
 * the estimated tokens per level, the limits in force, and a validation result listing any
 * violated limits.
 */
namespace Attain.Module.Sources.Contract.Models
{
    public class WorkingSetStatisticsModel
    {
        public int AcceptedSourceCount { get; set; }
        public int SourcesWithShortSummary { get; set; }
        public int SourcesWithDetailedSummary { get; set; }
        public int SourcesWithFullText { get; set; }
        public int EstimatedShortSummaryTokens { get; set; }
        public int EstimatedDetailedSummaryTokens { get; set; }
        public int EstimatedFullTextTokens { get; set; }
        public decimal ReadinessPercentage { get; set; }

        // Actual 4-metric token estimates
        public int LinkedRecordCount { get; set; }
        /// <summary>
        /// Source, record and total estimates are separate properties, so this model does not
        /// enforce that the total equals their sum.
        /// </summary>
        public int EstimatedSourceTokens { get; set; }
        public int EstimatedRecordTokens { get; set; }
        public int EstimatedTotalTokens { get; set; }
    }

    public class WorkingSetLimitsModel
    {
        public int MaxRecords { get; set; }
        public int MaxSources { get; set; }
        public int MaxCharacters { get; set; }
        public bool SafeguardsEnabled { get; set; }
    }

    public class WorkingSetValidationResultModel
    {
        public bool IsValid { get; set; }
        /// <summary>
        /// ViolatedLimits starts empty; AppliedLimits carries the limit values the check used and
        /// starts null.
        /// </summary>
        public List<string> ViolatedLimits { get; set; } = new();
        public string ErrorMessage { get; set; }
        public WorkingSetLimitsModel AppliedLimits { get; set; }
    }
}

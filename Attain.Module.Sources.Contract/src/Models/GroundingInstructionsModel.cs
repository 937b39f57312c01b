namespace Attain.Module.Sources.Contract.Models;

public class GroundingInstructionsModel
{
    /// <summary>
    /// Summaries of accepted sources - the only sources AI may cite
    /// </summary>
    public string AcceptedSourcesSummaries { get; set; }

    /// <summary>
    /// Detailed content from accepted sources for grounding - the only sources AI may cite
    /// </summary>
    public string SupportingSourceEvidence { get; set; }

    /// <summary>
    /// Current state of Records that may be considered
    /// </summary>
    public string CurrentRecordsContext { get; set; }
}

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// How much fidelity an attachment's text body can be given before it stops being worth
    /// downward propagation. The orchestrator can decide to roll a body up to a smaller model
    /// either when it exceeds that model's reserve threshold or explicitly when the user/caller
    /// has hinted at the body not being referenced verbatim.
    /// </summary>
    public enum AttachmentFidelityLevel
    {
        /// <summary>Full body verbatim — used for upward propagation and small-enough-for-target downward propagation.</summary>
        Full,

        /// <summary>Per-chunk SummaryJson strings, framed as "this attachment is condensed". Default downward propagation.</summary>
        Summary,

        /// <summary>Attachment name and source only — used when the body's summary is also too large for the target.</summary>
        ReferenceOnly
    }
}

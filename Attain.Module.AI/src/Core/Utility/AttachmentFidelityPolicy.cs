/*
 * Decides how much of one attachment a prompt message can carry, from its recency position, the
 * tokens still unclaimed and the costs of its full payload and stored summary. Calling it once per
 * attachment with a shrinking budget moves attachments down from Full to Summary to ReferenceOnly.
 */
namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// The fidelity ladder for message attachments. When the token budget can no
/// longer hold everything, an attachment falls down the ladder — Full → Summary → ReferenceOnly —
/// one rung at a time, back to front.
/// </summary>
public static class AttachmentFidelityPolicy
{
    /// <summary>An attachment under this many tokens counts as "small".</summary>
    public const int SmallAttachmentTokens = 1000;
    /// <summary>The "most recent" prompt positions that try the fidelity chain.</summary>
    public const int RecentMessages = 5;

    /// <summary>
    /// Resolves the fidelity an attachment on a given prompt message gets, given the tokens still
    /// unclaimed in the budget. Full when the message's slot is protected and the payload fits; else
    /// Summary when one exists and fits; else ReferenceOnly.
    /// </summary>
    /// <param name="messagePosition">The message's recency position: 0 is the most recent.</param>
    /// <param name="remainingBudget">Tokens left for attachments — the wallet minus what is already owed.</param>
    /// <param name="attachmentTokens">The attachment's stored full payload cost.</param>
    /// <param name="summaryTokens">The cost of its stored summary, or null when none exists.</param>
    public static AttachmentFidelityLevel Resolve(int messagePosition, int remainingBudget, int attachmentTokens, int? summaryTokens)
    {
        var fits = attachmentTokens <= remainingBudget;
        var small = attachmentTokens < SmallAttachmentTokens;
        // Position 0 may be any size up to half the remaining budget, and positions 1 to 5 must be
        // under 1000 tokens. Later positions never get Full. Example: with a budget of 1000, a
        // 600-token attachment at position 0 gives 600 > 500, so its slot is not protected.
        var protectedSlot = messagePosition == 0
            ? attachmentTokens <= remainingBudget * 0.5
            : messagePosition <= RecentMessages && small;

        if (protectedSlot && fits)
            return AttachmentFidelityLevel.Full;

        // A null summary skips this rung.
        if (summaryTokens is { } summary && summary <= remainingBudget)
            return AttachmentFidelityLevel.Summary;

        return AttachmentFidelityLevel.ReferenceOnly;
    }
}

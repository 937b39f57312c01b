/*
 * Phase values that TryAnnounceAttachment reports for an attachment during a live call.
 */
namespace Attain.Module.AI.Configuration
{
    /// <summary>Lifecycle of an attachment announcement on the realtime event channel.</summary>
    public enum AttachmentAnnouncementPhase
    {
        Uploaded,
        Ready,
        Failed
    }
}

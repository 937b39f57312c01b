/*
 * Payload for a communication rule; every member must be set in an object initializer, although
 * both id lists may still be set to null.
 */
namespace Attain.Contract.Models.Communication;

public class CommunicationEventData
{
    public required List<int>? AccountIds { get; set; }
    public required string ActionInternalRef { get; set; }
    public required string OriginalEventJsonData { get; set; }
    public required int RuleId { get; set; }

    public required List<int>? ExternalRecipientsIds { get; set; }
}

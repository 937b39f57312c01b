/*
 * One status change of a source, holding previous and new status ids with their titles, the acting
 * user, when it happened and a reason.
 */
namespace Attain.Module.Sources.Contract.Models;

public class StateTransitionModel
{
    public int Id { get; set; }
    public int SourceId { get; set; }
    public string SourceTitle { get; set; }
    public int PreviousStatusId { get; set; }
    public string PreviousStatusTitle { get; set; }
    public int NewStatusId { get; set; }
    public string NewStatusTitle { get; set; }
    public string TransitionType { get; set; }  // Accept, Reject, Supersede, Archive
    /// <summary>
    /// ActorId and TransitionedAt describe the change itself and are kept apart from the CreatedAt
    /// and CreatedBy audit fields.
    /// </summary>
    public int ActorId { get; set; }
    public DateTime TransitionedAt { get; set; }
    public string Reason { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
}

/*
 * Carries the outcome of checking whether one source may move to accepted status, with per-check
 * pass or fail entries and separate error entries.
 */
using Attain.Contract.Models;
namespace Attain.Module.Sources.Contract.Models;

public class AcceptanceValidationResultModel
{
    public bool IsValid { get; set; }
    public int SourceId { get; set; }
    public string SourceTitle { get; set; } = string.Empty;
    public string CurrentStatus { get; set; } = string.Empty;
    public string CurrentStatusInternalRef { get; set; } = string.Empty;
    public bool CanTransitionToAccepted { get; set; }
    /// <summary>
    /// Both lists start empty, so callers can add entries without a null check.
    /// </summary>
    public List<ValidationCheckModel> Checks { get; set; } = new();
    public List<ValidationErrorModel> Errors { get; set; } = new();
}

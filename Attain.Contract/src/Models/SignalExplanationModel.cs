/*
 * Holds a signal's id with optional explanation and context text.
 */
namespace Attain.Contract.Models;

public class SignalExplanationModel
{
    public int SignalId { get; set; }
    public string? Explanation { get; set; }
    public string? Context { get; set; }
}

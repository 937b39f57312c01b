namespace Attain.Module.Sources.Contract.Models;

/// <summary>
/// Readiness of the working set for chat/inference: whether it has sources available for assembly,
/// and the diagnostic messages that tell why not (e.g. an empty working set).
/// </summary>
public class WorkingSetValidationResult
{
    public bool IsValid { get; set; }
    public List<string> Messages { get; set; } = new();
}

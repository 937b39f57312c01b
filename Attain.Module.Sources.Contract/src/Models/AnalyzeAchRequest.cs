/*
 * Carries the source ids handed to an analyze call; the array has no default and starts null.
 */
namespace Attain.Module.Sources.Contract.Models;

public class AnalyzeAchRequest
{
    public int[] SourceIds { get; set; }
}

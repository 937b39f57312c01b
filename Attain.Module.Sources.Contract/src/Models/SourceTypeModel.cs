namespace Attain.Module.Sources.Contract.Models;

/// <summary>
/// The source type lookup entry of a source (one row of <c>REFSourceType</c>).
/// </summary>
public class SourceTypeModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string InternalRef { get; set; }
    public string Description { get; set; }
    public bool Active { get; set; }
    public int Order { get; set; }
}

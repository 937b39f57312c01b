namespace Attain.Module.Sources.Contract.Models;

/// <summary>
/// The authority-rank lookup entry for a source (one row of <c>SourceAuthorityLookup</c>).
/// </summary>
public class SourceAuthorityModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string InternalRef { get; set; }
    public int Rank { get; set; }
    public string Description { get; set; }
    public bool Active { get; set; }
}

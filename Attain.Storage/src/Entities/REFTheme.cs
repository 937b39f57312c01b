/*
 * Defines a versioned theme with a Link, a Resource, Active/Default flags and a collection of
 * REFThemeImage entries, plus its history class. OnCreateHistory copies the scalar values but not
 * Id or the Images collection. Each image has its own history class.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFTheme : VersionableWithHistory<REFThemeHistory>
{
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Title { get; set; }
    public string Link { get; set; }
    public string Resource { get; set; }
    public bool Active { get; set; }
    public bool Default { get; set; }
    /// <summary>
    /// Images is a navigation collection whose entries refer back to a theme through
    /// REFThemeImage.ThemeId.
    /// </summary>
    public virtual ICollection<REFThemeImage> Images { get; set; }

    protected override void OnCreateHistory(REFThemeHistory history)
    {
        history.InternalRef = InternalRef;
        history.Title = Title;
        history.Link = Link;
        history.Resource = Resource;
        history.Active = Active;
        history.Default = Default;
    }
}

public class REFThemeHistory : History
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Title { get; set; }
    public string? Link { get; set; }
    public string? Resource { get; set; }
    public bool Active { get; set; }
    public bool Default { get; set; }

    public override void SetRecordId(int id) { Id = id; }
}

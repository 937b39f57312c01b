/*
 * Holds an older favourite record and its history class, built on the same
 * VersionableWithHistory/History pattern as REFFavorite. The entity uses Section where REFFavorite
 * uses Category, also carries Label and BuiltIn, and has no Network flag pair. OnCreateHistory
 * copies every property, Id included, into a REFFavoriteOldHistory, and that class can also take
 * its Id through SetRecordId.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFFavoriteOld : VersionableWithHistory<REFFavoriteOldHistory>
{
    public override int Id { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Label is copied into history here, whereas in REFFavorite only the history class has a
    /// Label.
    /// </summary>
    public string Label { get; set; }
    public string InternalRef { get; set; }
    public string Section { get; set; }
    public int Order { get; set; }
    public bool Active { get; set; }
    public bool Default { get; set; }
    public bool LinkActive { get; set; }
    public bool LinkDefault { get; set; }
    public bool PreviewActive { get; set; }
    public bool PreviewDefault { get; set; }
    public bool NestedActive { get; set; }
    public bool NestedDefault { get; set; }
    public bool RgraphActive { get; set; }
    public bool RgraphDefault { get; set; }
    public bool MatrixActive { get; set; }
    public bool MatrixDefault { get; set; }
    public bool MatrixL1Active { get; set; }
    public bool MatrixL1Default { get; set; }
    public bool MatrixL2Active { get; set; }
    public bool MatrixL2Default { get; set; }
    public bool MatrixL3Active { get; set; }
    public bool MatrixL3Default { get; set; }
    public bool MatrixLXActive { get; set; }
    public bool MatrixLXDefault { get; set; }
    /// <summary>
    /// BuiltIn is a single flag rather than an Active/Default pair, and REFFavoriteOldHistory
    /// stores it as well.
    /// </summary>
    public bool BuiltIn { get; set; }

    /// <summary>
    /// Assigns each entity property to the history property of the same name, one line per
    /// property, so the snapshot matches the entity field for field. Default is written before
    /// Active here, which has no effect because the assignments are independent.
    /// </summary>
    protected override void OnCreateHistory(REFFavoriteOldHistory history)
    {
        history.Id = Id;
        history.Title = Title;
        history.Label = Label;
        history.InternalRef = InternalRef;
        history.Section = Section;
        history.Order = Order;
        history.Default = Default;
        history.Active = Active;
        history.LinkDefault = LinkDefault;
        history.LinkActive = LinkActive;
        history.PreviewActive = PreviewActive;
        history.PreviewDefault = PreviewDefault;
        history.NestedActive = NestedActive;
        history.NestedDefault = NestedDefault;
        history.RgraphActive = RgraphActive;
        history.RgraphDefault = RgraphDefault;
        history.MatrixActive = MatrixActive;
        history.MatrixDefault = MatrixDefault;
        history.MatrixL1Active = MatrixL1Active;
        history.MatrixL1Default = MatrixL1Default;
        history.MatrixL2Active = MatrixL2Active;
        history.MatrixL2Default = MatrixL2Default;
        history.MatrixL3Active = MatrixL3Active;
        history.MatrixL3Default = MatrixL3Default;
        history.MatrixLXActive = MatrixLXActive;
        history.MatrixLXDefault = MatrixLXDefault;
        history.BuiltIn = BuiltIn;
    }

}

/// <summary>
/// History row for REFFavoriteOld. Its strings are declared nullable while the entity's are not, so
/// the history columns accept null.
/// </summary>
public class REFFavoriteOldHistory : History
{
    public int Id { get; set; }

    public string? Title { get; set; }

    public string? Label { get; set; }

    public string? InternalRef { get; set; }

    public string? Section { get; set; }

    public int Order { get; set; }

    public bool Active { get; set; }

    public bool Default { get; set; }

    public bool LinkActive { get; set; }

    public bool LinkDefault { get; set; }

    public bool PreviewActive { get; set; }

    public bool PreviewDefault { get; set; }

    public bool NestedActive { get; set; }

    public bool NestedDefault { get; set; }

    public bool RgraphActive { get; set; }

    public bool RgraphDefault { get; set; }

    public bool MatrixActive { get; set; }

    public bool MatrixDefault { get; set; }
    public bool MatrixL1Active { get; set; }
    public bool MatrixL1Default { get; set; }
    public bool MatrixL2Active { get; set; }
    public bool MatrixL2Default { get; set; }
    public bool MatrixL3Active { get; set; }
    public bool MatrixL3Default { get; set; }
    public bool MatrixLXActive { get; set; }
    public bool MatrixLXDefault { get; set; }

    public bool BuiltIn { get; set; }

    /// <summary>
    /// Sets Id to the given value. OnCreateHistory also writes Id from the entity, so the value
    /// from the later call is the one kept.
    /// </summary>
    public override void SetRecordId(int id) { Id = id; }

}

/*
 * Defines a versioned image belonging to a REFTheme, with integer Dimension, FixedValue and Margin
 * values, plus its history class. OnCreateHistory copies the image values and ThemeId, so a
 * snapshot keeps the theme the image belonged to at that moment. It does not copy Id, which the
 * history takes through SetRecordId.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFThemeImage : VersionableWithHistory<REFThemeImageHistory>
{
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Image { get; set; }
    public int Dimension { get; set; }
    public int FixedValue { get; set; }
    public int Margin { get; set; }

    /// <summary>
    /// ThemeId is a non-nullable int, so every image row has to name a theme.
    /// </summary>
    [ForeignKey("Theme")]
    public int ThemeId { get; set; }
    public virtual REFTheme Theme { get; set; }

    protected override void OnCreateHistory(REFThemeImageHistory history)
    {
        history.InternalRef = InternalRef;
        history.Image = Image;
        history.Dimension = Dimension;
        history.FixedValue = FixedValue;
        history.Margin = Margin;
        history.ThemeId = ThemeId;
    }
}

public class REFThemeImageHistory : History
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Image { get; set; }
    public int Dimension { get; set; }
    public int FixedValue { get; set; }
    public int Margin { get; set; }

    public int ThemeId { get; set; }

    public override void SetRecordId(int id) { Id = id; }
}

/*
 * A home tile placed in a category, extending HomeTileModel with a display order, look, action,
 * badge, count and authorship fields. Most optional string fields and Count carry Newtonsoft's
 * NullValueHandling.Ignore, so a null value drops the property from the serialized JSON instead of
 * writing null.
 */
using Newtonsoft.Json;

namespace Attain.Contract.Models;

public class HomeCategoryTileModel : HomeTileModel
{
    // "position" in UI
    public int Order { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Data { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Type { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Icon { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Image { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Accent { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Color { get; set; }

    /// <summary>
    /// Action and Badge have no Ignore setting, so a null action or badge is still written out as
    /// null.
    /// </summary>
    public HomeCategoryTileActionModel Action { get; set; }
    public HomeCategoryTileBadgeModel Badge { get; set; }

    /// <summary>
    /// Nullable so a tile without a count leaves the key out, while a count of 0 is still written.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? Count { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Link { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Owners { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Author { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Label { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Size { get; set; }

    // for user##empty-page##image
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string BackgroundRef { get; set; }

    public int Version { get; set; }
}

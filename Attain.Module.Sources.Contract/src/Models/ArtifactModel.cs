/*
 * An artifact together with its text extraction records; Texts starts as an empty list.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ArtifactModel : ArtifactItemModel
{
    public ICollection<ArtifactTextModel> Texts { get; set; } = new List<ArtifactTextModel>();
}

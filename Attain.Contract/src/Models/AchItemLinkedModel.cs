/*
 * Extends AchItemModel with a link type, its id and a link side.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class AchItemLinkedModel : AchItemModel
{
    public AchItemLinkedModel()
    {
    }

    /// <summary>
    /// Hands the source to the base copy constructor; the link fields keep their defaults.
    /// </summary>
    public AchItemLinkedModel(AchItemModel baseObject) : base(baseObject)
    {
    }

    public string LinkType { get; set; }
    public int LinkTypeId { get; set; }
    public string LinkSide { get; set; }
}

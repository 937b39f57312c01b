/*
 * A linked individual with an effort range, a HasEffort flag and an incentive; the nullable values
 * stay null when not given.
 */
using Attain.Contract.Dtos;

namespace Attain.Contract.Models;

public class IndItemLinkedToAchModel : IndItemLinkedModel
{
    public int? MinEffort { get; set; }
    public int? MaxEffort { get; set; }
    public bool HasEffort { get; set; }
    public int? Incentive { get; set; }

    public IndItemLinkedToAchModel()
        : base()
    {
    }

    public IndItemLinkedToAchModel(IndItemModel baseObject) : base(baseObject)
    {
    }
}

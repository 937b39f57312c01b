/*
 * Adds an effort range, a HasEffort flag and an incentive to a linked Ach item.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class AchItemLinkedToIndModel : AchItemLinkedModel
    {
        public AchItemLinkedToIndModel()
        {
        }

        /// <summary>
        /// Goes through the AchItemModel copy path via AchItemLinkedModel; the effort and incentive
        /// fields stay null or false.
        /// </summary>
        public AchItemLinkedToIndModel(AchItemModel baseObject) : base(baseObject)
        {
        }

        public int? MinEffort { get; set; }
        public int? MaxEffort { get; set; }
        public bool HasEffort { get; set; }

        public int? Incentive { get; set; }
    }
}

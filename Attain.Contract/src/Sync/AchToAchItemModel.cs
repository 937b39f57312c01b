/*
 * Links two achievements by id, with integer Direction and Degree fields and a ParentLevel1 flag.
 */
namespace Attain.Contract.Sync
{
    public class AchToAchItemModel
    {
        public int Ach1Id { get; set; }
        public int Ach2Id { get; set; }
        public int Direction { get; set; }
        public int Degree { get; set; }
        public bool ParentLevel1 { get; set; }
    }
}

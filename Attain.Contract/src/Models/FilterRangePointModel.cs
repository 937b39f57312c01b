/*
 * One point of the range filter: which individuals relative to the signed-in one are included
 * (IndDirection: 0 self and peers, 1 management above, 2 reports below, -1 others), how many
 * levels (Level, -1 all; MaxLevel the most offered), whether it is selected, and its order.
 */
namespace Attain.Contract.Models
{
    public class FilterRangePointModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int IndDirection { get; set; }
        public bool Selected { get; set; }
        public int Level { get; set; }
        public int MaxLevel { get; set; }
        public int Order { get; set; }
    }
}

/*
 * Describes one target of an achievement as a label, a condition, a decimal value and its unit.
 */
namespace Attain.Contract.Models.Ai
{
    public class AchTargetItemModel
    {
        public int TargetId { get; set; }
        public string Label { get; set; }
        public string Condition { get; set; }
        public decimal Value { get; set; }
        public string Unit { get; set; }
    }
}

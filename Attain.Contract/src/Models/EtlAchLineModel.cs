/*
 * One row of an achievement import file as read: its row index, the titles at levels one to five,
 * the description, the owner's names, the end date, the achievement id when given, the indicator
 * with its date, notes, order, status and supports cells (all as text), and the issue found in it.
 */
namespace Attain.Contract.Models
{
    public class EtlAchLineModel
    {
        public int RowIndex { get; set; }
        public string L1 { get; set; }
        public string L2 { get; set; }
        public string L3 { get; set; }
        public string L4 { get; set; }
        public string L5 { get; set; }
        public string Description { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string EndDate { get; set; }
        public int? AchId { get; set; }
        public string Indicator { get; set; }
        public string IndicatorDate { get; set; }
        public string Notes { get; set; }
        public string Order { get; set; }
        public string Status { get; set; }
        public string Supports { get; set; }
        public string Issue { get; set; }
    }
}

/*
 * The column of each field in the header of an achievement import file (-1 when the column is
 * absent): the titles at levels one to five, description, end date, the owner (or first and last
 * name), the achievement id, indicator with its date, notes, order, status and supports.
 */
namespace Attain.Contract.Models
{
    public class EtlAchHeaderIndexModel
    {
        public int L1 { get; set; }
        public int L2 { get; set; }
        public int L3 { get; set; }
        public int L4 { get; set; }
        public int L5 { get; set; }
        public int Description { get; set; }
        public int EndDate { get; set; }
        public int LastName { get; set; }
        public int FirstName { get; set; }
        public int AchId { get; set; }
        public int Indicator { get; set; }
        public int IndicatorDate { get; set; }
        public int Owner { get; set; }
        public int Notes { get; set; }
        public int Order { get; set; }
        public int Status { get; set; }
        public int Supports { get; set; }
    }
}

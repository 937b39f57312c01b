/*
 * One row of an individuals import file as read: its row index, the level cells one to five, the
 * names, email and department (all as text), the individual id when given, and the issue found
 * in it.
 */
namespace Attain.Contract.Models
{
    public class EtlIndLineModel
    {
        public int RowIndex { get; set; }
        public string L1 { get; set; }
        public string L2 { get; set; }
        public string L3 { get; set; }
        public string L4 { get; set; }
        public string L5 { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PreferredName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public int? IndId { get; set; }
        public string Issue { get; set; }
    }
}

/*
 * The column of each field in the header of an individuals import file (-1 when the column is
 * absent): the levels one to five, first, last and preferred name, email, department and the
 * individual id.
 */
namespace Attain.Contract.Models
{
    public class EtlIndHeaderIndexModel
    {
        public int L1 { get; set; }
        public int L2 { get; set; }
        public int L3 { get; set; }
        public int L4 { get; set; }
        public int L5 { get; set; }
        public int FirstName { get; set; }
        public int LastName { get; set; }
        public int PreferredName { get; set; }
        public int Email { get; set; }
        public int Department { get; set; }
        public int IndId { get; set; }
    }
}

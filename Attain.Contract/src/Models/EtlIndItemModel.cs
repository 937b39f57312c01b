/*
 * One individual read from an import file: its row, its level in the hierarchy, the row of its
 * parent (-1 when none), the names, email and department, the individual id once known, the issues
 * found while checking or saving it, and whether it was saved.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class EtlIndItemModel
    {
        public int RowIndex { get; set; }
        public int Level { get; set; }
        public int ParentIndRowIndex { get; set; }
        public int? IndId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PreferredName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public List<string> Issues { get; set; } = new List<string>();
        public bool Saved { get; set; }
    }
}

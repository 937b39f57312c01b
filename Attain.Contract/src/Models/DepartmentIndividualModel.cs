/*
 * An individual with an optional manager and department ids, and a plain list of individual ids;
 * both lists start empty, not null.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class DepartmentIndividualModel
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;

        public int? ManagerId { get; set; }
        public List<int> DepartmentIds { get; set; } = new();
    }

    public class DepartmentMembersModel
    {
        public List<int> IndIds { get; set; } = new();
    }
}

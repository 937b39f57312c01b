/*
 * Names one department by id and title, with its active flag.
 */
namespace Attain.Contract.Models.Ai
{
    public class IndDepartmentItemModel
    {
        public int DepartmentId { get; set; }
        public string Title { get; set; }
        public bool Active { get; set; }
    }
}

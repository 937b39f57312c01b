/*
 * Creates a department (Id 0) or updates the one with that id: its title and whether it is active.
 */
namespace Attain.Contract.Models
{
    public class DepartmentUpsertModel
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public bool Active { get; set; }
    }
}

/*
 * One department as the admin screens list it: its id, title, whether it is active, and how many
 * individuals are linked to it.
 */
namespace Attain.Contract.Models
{
    public class DepartmentModel
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public bool Active { get; set; }
        public int MemberCount { get; set; }
    }
}

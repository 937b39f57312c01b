/*
 * One item linked into a network: an achievement, individual or organization ("ach", "ind",
 * "org"), with its title and status color.
 */
namespace Attain.Contract.Models
{
    public class NetworkLinkedItemModel
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string? Color { get; set; }
    }
}

/*
 * Describes one search hit for display: id, item type, title, type and label, creator, preview,
 * link, optional status, owners and end date, and modification time.
 */
namespace Attain.Contract.Models
{
    public class SearchEngineResultModel
    {
        public int Id { get; set; }
        public TypItemModel ItemType { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string? TypeLabel { get; set; }
        public string Creator { get; set; }
        public string Preview { get; set; }
        public string Link { get; set; }
        public string? Status { get; set; }
        public string? OwnersLabel { get; set; }
        public string? Owners { get; set; }
        /// <summary>
        /// Held as text, unlike ModifiedAt, which is a DateTime.
        /// </summary>
        public string? EndDate { get; set; }
        public DateTime ModifiedAt { get; set; }
    }
}

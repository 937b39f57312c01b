/*
 * Carries one matrix cell's data: id, title, optional status text and color, type, linked item ids
 * with an optional id-to-text map, display flags and primary individuals.
 */
namespace Attain.Contract.Models

{

    public class MatrixItemModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string? StatusText { get; set; }
        public string? StatusColor { get; set; }
        public string Type { get; set; }
        public List<int> Links { get; set; }
        public Dictionary<int, string>? LinksEx { get; set; }
        public string? TitleClass { get; set; }
        /// <summary>
        /// Marked obsolete, so every use gives a compiler warning naming Restricted.
        /// </summary>
        [Obsolete("Use Restricted instead.")]
        public bool Unsecured { get; set; }
        public bool Restricted { get; set; }
        public bool Contextual { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add without a null check.
        /// </summary>
        public IList<IndWithInfoModel> PrimaryInds { get; set; } = new List<IndWithInfoModel>();
    }

}

namespace Attain.Contract.Models
{
    /// <summary>
    /// A PoC that is no longer under development.
    /// </summary>
    [Obsolete("A PoC that is no longer under development.")]
    public class BonusItemModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
    }
}

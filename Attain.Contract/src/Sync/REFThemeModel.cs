/*
 * One theme with its key, title, link and resource strings, plus active and default flags.
 */
namespace Attain.Contract.Sync
{
    public class REFThemeModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public string Resource { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
    }
}

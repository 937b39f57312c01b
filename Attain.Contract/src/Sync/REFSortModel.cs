/*
 * One sort option for a subject, with an integer key, a title, active and default flags, and an
 * Order for listing.
 */
namespace Attain.Contract.Sync
{
    public class REFSortModel
    {
        public int Id { get; set; }
        public int InternalRef { get; set; }
        public string Title { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
        public int Order { get; set; }
        public int SubjectId { get; set; }
    }
}

/*
 * A subject with an id, an InternalRef key and a title.
 */
namespace Attain.Contract.Sync
{
    public class SECSubjectModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
    }
}

/*
 * Describes one link type. It holds a title for each end, an integer key, a Direction held as
 * text, active and default flags, the subject ids at the source and target ends, and source item
 * types serialized into a string.
 */
namespace Attain.Contract.Sync
{
    public class REFLinkTypeModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string LinkedTitle { get; set; }

        public int InternalRef { get; set; }

        public string Direction { get; set; }

        public bool Active { get; set; }
        public bool Default { get; set; }

        public int SubjectId { get; set; }
        public int TargetSubjectId { get; set; }

        //v.6
        public string SerializedSourceItemTypes { get; set; }//For example : "[1,15,25]";
    }
}

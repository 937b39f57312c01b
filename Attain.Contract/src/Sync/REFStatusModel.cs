/*
 * One status for a subject, optionally tied to a type through TypeId. Besides title, colour and
 * order, it carries flags for open, achieved, active and default. It also records whether an agree
 * note is required and holds a StatusRequires value.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Sync
{
    public class REFStatusModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
        public string Color { get; set; }
        public bool Open { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
        public int Order { get; set; }
        public bool Achieved { get; set; }

        public bool ReqAgreeNote { get; set; }

        public StatusRequires Requires { get; set; }

        public int? TypeId { get; set; }

        public int SubjectId { get; set; }
    }
}

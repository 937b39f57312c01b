/*
 * Versioned subject with an InternalRef and a Title. It derives from Versionable and has no
 * history type.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SECSubject : Versionable
    {
        public override int Id { get; set; }

        public string InternalRef { get; set; }
        public string Title { get; set; }
    }
}

/*
 * Versioned permission definition pairing a Title with a Permission mask. It derives from
 * Versionable, so it has no history type.
 */
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities
{
    public class SECPermission : Versionable
    {
        public override int Id { get; set; }

        public string Title { get; set; }
        public Permission Mask { get; set; }
    }
}

/*
 * Versioned permission level with a Title and a PermissionLevel mask. Like SECPermission, it
 * derives from Versionable and keeps no history snapshot.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities
{
    public class SECPermissionLevel : Versionable
    {
        public override int Id { get; set; }
        public string Title { get; set; }
        public PermissionLevel Mask { get; set; }
    }
}

/*
 * Join row linking one SECPermissionLevel to one SECPermission. Each ForeignKey attribute names
 * the navigation that its integer key backs. It derives from Versionable and has no history type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SECPermissionLevelToPermission : Versionable
    {
        public override int Id { get; set; }

        [ForeignKey("PermissionLevel")]
        public int PermissionLevelId { get; set; }
        public virtual SECPermissionLevel PermissionLevel  { get; set; }

        [ForeignKey("Permission")]
        public int PermissionId { get; set; }
        public virtual SECPermission Permission { get; set; }
    }
}

/*
 * Three-way join row linking a SECSubject, a SECRole and a SECPermission. It derives from
 * Versionable and has no history type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SECSubjectToRoleToPermission : Versionable
    {
        public override int Id { get; set; }

        /// <summary>
        /// The names in these ForeignKey attributes match the navigation properties declared below,
        /// which is how EF pairs each key with its navigation.
        /// </summary>
        [ForeignKey("Subject")]
        public int SubjectId { get; set; }

        [ForeignKey("Role")]
        public int RoleId { get; set; }

        [ForeignKey("Permission")]
        public int PermissionId { get; set; }

        public virtual SECSubject Subject { get; set; }
        public virtual SECRole Role { get; set; }
        public virtual SECPermission Permission { get; set; }
    }
}

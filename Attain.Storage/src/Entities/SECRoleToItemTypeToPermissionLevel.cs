/*
 * Ties a role to an item type and a permission level, together with inheritance settings, a direct
 * permission mask and a link direction. It is a Versionable row with no history type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities
{
    public class SECRoleToItemTypeToPermissionLevel : Versionable
    {
        public override int Id { get; set; }

        [ForeignKey("Role")]
        public int RoleId { get; set; }
        public virtual SECRole Role { get; set; }

        /// <summary>
        /// This is a second foreign key to SECRole. The ForeignKey attributes tell EF whether each
        /// key backs the Role or the InheritanceRole navigation.
        /// </summary>
        [ForeignKey("InheritanceRole")]
        public int InheritanceRoleId { get; set; }
        public virtual SECRole InheritanceRole { get; set; }

        /// <summary>
        /// Nullable, so a row may have no inheritance level.
        /// </summary>
        public int? InheritanceLevel { get; set; }

        public InheritanceType InheritanceType { get; set; }

        /// <summary>
        /// The attribute names ItemType, so TypeId maps to that navigation even though the names
        /// differ.
        /// </summary>
        [ForeignKey("ItemType")]
        public int TypeId { get; set; }

        public virtual REFType ItemType { get; set; }

        [ForeignKey("PermissionLevel")]
        public int PermissionLevelId { get; set; }
        public virtual SECPermissionLevel PermissionLevel { get; set; }

        public Permission PermissionMask { get; set; }

        public LinkDirection Direction { get; set; }
    }
}

/*
 * Names a security role with an optional permission level and the roles it inherits.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class SecurityRoleItemModel
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public PermissionLevelItemModel? PermissionLevel { get; set; }
        /// <summary>
        /// Starts empty, so it is not null by default.
        /// </summary>
        public IList<SecurityInheritanceRoleItemModel> InheritedRoles { get; set; } = new List<SecurityInheritanceRoleItemModel>();
    }
}

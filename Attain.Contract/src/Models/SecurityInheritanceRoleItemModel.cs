/*
 * Names a role with a permission level and an integer inheritance level; PermissionLevel is null
 * until set.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class SecurityInheritanceRoleItemModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public PermissionLevelItemModel PermissionLevel { get; set; }
        public int InheritanceLevel { get; set; }
    }
}

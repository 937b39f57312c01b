/*
 * Links an achievement to an indicator. It records the role both as a RoleId and as a RoleType
 * mask, along with an optional link type, Direction, Degree, and a permission level mask and a
 * permission mask for the link.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Sync
{
    public class AchToIndItemModel
    {
        public int AchId { get; set; }
        public int IndId { get; set; }

        public int RoleId { get; set; }
        public RoleType RoleMask { get; set; } //v.6

        public int? LinkTypeId { get; set; }

        public int Direction { get; set; }
        public int Degree { get; set; }

        public PermissionLevelType PermissionLevelMask { get; set; } //range level of the user link
        public PermissionType PermissionMask { get; set; } //specific expected permissions from user in to account
    }
}

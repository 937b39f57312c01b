/*
 * Holds the agreement state for an item: visibility and permission flags, a first-time marker, a
 * pending state, a change count and an ApproveStatus.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class AgreementInfoModel
    {
        public bool HideApproval { get; set; }
        public bool FirstTime { get; set; }
        public bool Pending { get; set; }
        public bool CanSee { get; set; }
        public bool CanAgree { get; set; }
        public int ChangesCount { get; set; }
        public ApproveStatus Approve { get; set; }
    }
}

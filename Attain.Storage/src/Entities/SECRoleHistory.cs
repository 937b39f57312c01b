/*
 * Snapshot of SECRole with the same Title, mask and flags. SetRecordId overwrites Id with the
 * source record's key.
 */
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities
{
    public class SECRoleHistory : History
    {
        public int Id { get; set; }

        public string Title { get; set; }
        public Role Mask { get; set; }
        public bool Primary { get; set; }
        public bool Active { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}

/*
 * Versioned role with a Title, a Role mask, and Primary and Active flags. OnCreateHistory copies
 * all five stored values, Id included, into SECRoleHistory.
 */
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities
{
    public class SECRole : VersionableWithHistory<SECRoleHistory>
    {
        public override int Id { get; set; }

        public string Title { get; set; }
        public Role Mask { get; set; }
        public bool Primary { get; set; }
        public bool Active { get; set; }

        override protected void OnCreateHistory(SECRoleHistory history)
        {
            history.Id = Id;
            history.Title = Title;
            history.Mask = Mask;
            history.Primary = Primary;
            history.Active = Active;
        }
    }
}

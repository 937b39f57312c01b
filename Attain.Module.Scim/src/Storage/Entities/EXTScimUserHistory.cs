/*
 * History row that mirrors each data field of EXTScimUser at the time the history is made. Active
 * is nullable here even though it is required on the user.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Scim.Storage.Entities
{   
    public class EXTScimUserHistory : History
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string UserName { get; set; }
        public bool? Active { get; set; }
        public string ExternalIdentifier { get; set; }
        public string DisplayName { get; set; }
        public string FormattedName { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string ElectronicMailAddresses { get; set; }
        public string Department { get; set; }
        public string Manager { get; set; }
    
        /// <summary>
        /// Stores the owning user's ID passed in by the history base, the same value
        /// EXTScimUser.GetRecordId returns.
        /// </summary>
        public override void SetRecordId(int id)
        {
            Id = id;
        }
    }
}

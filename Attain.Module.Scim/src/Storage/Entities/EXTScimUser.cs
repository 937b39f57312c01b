/*
 * Entity for a stored SCIM user that keeps versioned history rows of type EXTScimUserHistory.
 * OnCreateHistory copies every data field into a history row, so any new field must also be added
 * there, on EXTScimUserHistory and in both mappings. The Schema constant exposes the SCIM user
 * schema from ScimConstants.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations;

namespace Attain.Module.Scim.Storage.Entities
{   
    public class EXTScimUser: VersionableWithHistory<EXTScimUserHistory>
    {
        public override int Id { get; set; }
        public const string Schema = Attain.Module.Scim.Core.ScimConstants.UserSchema;
        public string Identifier { get; set; }
        public string UserName { get; set; }
        public bool Active { get; set; }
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
        /// The history base uses this value as the record ID, which is the user's own Id.
        /// </summary>
        public override int GetRecordId()
        {
            return Id;
        }
        /// <summary>
        /// Copies the user's Id too, so each history row points back to its user; the non-nullable
        /// Active is stored in the history's nullable Active.
        /// </summary>
        protected override void OnCreateHistory(EXTScimUserHistory history)
        {
            history.Id = Id;
            history.Identifier = Identifier;
            history.UserName = UserName;
            history.Active = Active;
            history.ExternalIdentifier = ExternalIdentifier;
            history.DisplayName = DisplayName;
            history.FormattedName = FormattedName;
            history.FamilyName = FamilyName;
            history.GivenName = GivenName;
            history.NamePrefix = NamePrefix;
            history.NameSuffix = NameSuffix;
            history.ElectronicMailAddresses = ElectronicMailAddresses;
            history.Department = Department;
            history.Manager = Manager;
        }
    }
}

/*
 * One row of an individuals import file as read by the CSV reader: every column is kept as text
 * under the field names that EtlRecordMap gives them.
 */
namespace Attain.Contract.Models
{
    public class EtlRecord
    {
        public string AssociateId { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Login { get; set; }
        public string ManagerId { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string Visible { get; set; }
    }
}

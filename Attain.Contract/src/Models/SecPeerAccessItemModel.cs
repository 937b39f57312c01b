/*
 * Records peer access between two individuals, with a degree, optional correlation name, manager
 * id and reason.
 */
namespace Attain.Contract.Models
{
    public class SecPeerAccessItemModel
    {
        public int Id { get; set; }
        public int Ind1Id { get; set; }
        public int Ind2Id { get; set; }
        public int Degree { get; set; }
        public string? CorrelationName { get; set; }
        public int? ManagerId { get; set; }
        public string? Reason { get; set; }
    }
}

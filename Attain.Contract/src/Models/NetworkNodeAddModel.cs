/*
 * Asks for a new node at X, Y that references an achievement, individual or organization by id.
 */
namespace Attain.Contract.Models

{

    public class NetworkNodeAddModel
    {
        public int? AchId { get; set; }
        public int? IndId { get; set; }
        public int? OrgId { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

}

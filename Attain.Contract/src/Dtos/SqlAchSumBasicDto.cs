/*
 * Holds open, closed and total counts plus pending approvals, keyed by a nullable id.
 */
namespace Attain.Contract.Dtos
{
    public class SqlAchSumBasicDto
    {
        public int? Id { get; set; }
        public int Open { get; set; }
        public int Closed { get; set; }
        public int Count { get; set; }
        public int PendingApprovals { get; set; }
    }
}

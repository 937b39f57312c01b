/*
 * Summary row of integer tallies keyed by a nullable Id: critical, warning, open and overdue,
 * overdue indicators, no future expected indicators and no deliverable.
 */
namespace Attain.Contract.Dtos
{
    public class SqlAchSumDto
    {
        public int? Id { get; set; }

        public int Critical { get; set; }

        public int Warning { get; set; }

        public int Open { get; set; }

        public int Overdue { get; set; }

        public int OverdueIndicators { get; set; }

        public int NoFutureExpectedIndicators { get; set; }
        public int NoDeliverable { get; set; }

    }
}

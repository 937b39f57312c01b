/*
 * Summary tallies keyed by a nullable Id: active, active with no open achievements, and support
 * tickets.
 */
namespace Attain.Contract.Dtos
{
    public class SqlIndSumDto
    {
        public int? Id { get; set; }

        public int Active { get; set; }

        public int ActiveNoOpenAchievements { get; set; }

        public int SupportTickets { get; set; }

    }
}

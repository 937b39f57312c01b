/*
 * Named schedule whose Title and Cron expression are both required.
 */
namespace Attain.Contract.Models
{
    public class ScheduleModel
    {
        public int Id { get; set; }

        public required string Title { get; set; }

        public required string Cron { get; set; }
    }
}

/*
 * Carries a new schedule and timezone for a job; both may be null.
 */
namespace Attain.Contract.Models.Admin
{
    public class JobScheduleUpdateModel
    {
        public string? Schedule { get; set; }
        public string? Timezone { get; set; }
    }
}

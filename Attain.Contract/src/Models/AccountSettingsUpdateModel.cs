/*
 * A partial settings update. The nullable flags keep "not given" (null) apart from false, and for
 * the string template a null serves the same purpose.
 */
namespace Attain.Contract.Models
{
    public class AccountSettingsUpdateModel
    {
        public bool? ShowCancelledAchievements { get; set; }
        public bool? ShowDeletedAchievements { get; set; }
        public string WeeklyEmailTemplate { get; set; }
        public bool? UseApprovePopup { get; set; }
        public bool? ShowInactiveIndividuals { get; set; }
    }
}

/*
 * Holds an account's display, weekly email, proxy, sync and UX preferences in one flat object.
 * Sync behaviour is typed by the SynchronizationMode and SynchronizationDataRange enums.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class AccountSettingsModel
    {
        public bool ShowCancelledAchievements { get; set; }
        public bool ShowDeletedAchievements { get; set; }
        public string WeeklyEmailTemplate { get; set; }
        public string WeeklyEmailTemplateName { get; set; }
        /// <summary>
        /// No initializer, so this is null unless a caller assigns it.
        /// </summary>
        public ICollection<string> WeeklyEmailTemplateSections { get; set; }
        public bool ProxyAccess { get; set; }
        public SynchronizationMode SyncMode { get; set; }
        public SynchronizationDataRange SyncDataRange { get; set; }
        public bool UseApprovePopup { get; set; }
        public bool ShowInactiveIndividuals { get; set; }
        public bool ShowDescriptionUnderTitleInDetail { get; set; }
        public bool UXAnimations { get; set; }
        public bool ExpandDetailEmptySections { get; set; }
        /// <summary>
        /// This is a plain int rather than an enum, and nothing here limits its values.
        /// </summary>
        public int ReleaseMode { get; set; }
    }
}

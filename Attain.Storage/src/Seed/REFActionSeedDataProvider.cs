/*
 * Supplies the reference list of rule actions as one fluent chain keyed on InternalRef. The Export
 * attribute registers it as an ISeedDataProvider, and it carries the Actions seeding priority.
 * Each New adds an active Communication action. Each Update that follows names a code already
 * added, with a lambda that changes only its Title. This is how send-email, push-notification and
 * generate-alert get shorter titles while their codes stay fixed.
 */
using Attain.Contract.Enums;
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Actions)] // Integer indicating seeding order (lower priority = earlier)
    public class REFActionSeedDataProvider : SeedDataProviderBase<REFAction>
    {
        /// <summary>
        /// The base receives a selector for InternalRef, and the Update calls refer to entries by
        /// that same string, so the code in a New and in its Update must match exactly.
        /// </summary>
        public REFActionSeedDataProvider()
            : base(e => e.InternalRef) { }

        // 1) The codes here must be unique
        // 2) Never change the code..always add a new one and deactivate the old one
        // 4) Never delete a code
        // 5) You can update the title at will
        public override IList<SeedItem<REFAction>> GetEntities() =>
        new List<SeedItem<REFAction>>()
            .New(new REFAction
            {
                InternalRef = "send-email",
                Title = "Send Email Achievement Updated",
                Category = ActionCategory.Communication,
                Active = true,
            })
            .Update("send-email",
                a => a.Title = "Send Email"
            )
            .New(new REFAction
            {
                InternalRef = "push-notification",
                Title = "Push Notification Achievement Updated",
                Category = ActionCategory.Communication,
                Active = true,
            })
            .Update("push-notification",
                a => a.Title = "Push Notification"
            )
            .New(new REFAction
            {
                InternalRef = "generate-alert",
                Title = "Generate Alert Achievement Updated",
                Category = ActionCategory.Communication,
                Active = true,
            })
            .Update("generate-alert",
                a => a.Title = "Generate Alert"
            )
            .New(new REFAction
            {
                InternalRef = "show-banner",
                Title = "Show Banner",
                Category = ActionCategory.Communication,
                Active = true,
            })
            .New(new REFAction
            {
                InternalRef = "show-popup",
                Title = "Show Popup",
                Category = ActionCategory.Communication,
                Active = true,
            })
            ;
    }
}

/*
 * Supplies the nine event types as a single fluent chain of New calls keyed on InternalRef,
 * registered as an ISeedDataProvider and tagged with the EventTypes seeding priority. Every entry
 * is created active, and none is changed afterwards in this chain. A code and its title need not
 * read alike: password-reset-confirmation is titled Password Reset Completed. So anything that
 * matches on an event type should use the code, which stays stable, rather than the title, which
 * may be edited.
 */
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.EventTypes)] // Integer indicating seeding order (lower priority = earlier)
    public class REFEventTypeSeedDataProvider : SeedDataProviderBase<REFEventType>
    {
        /// <summary>
        /// The base is given InternalRef as the key selector, so the uniqueness rule below applies
        /// to that string. Adding a tenth type means appending another New with a fresh code, not
        /// editing an existing one.
        /// </summary>
        public REFEventTypeSeedDataProvider() : base(e => e.InternalRef)
        {
        }
        // 1) The codes here must be unique
        // 2) Never change the code..always add a new one and deactivate the old one
        // 4) Never delete a code
        // 5) You can update the title at will
        public override IList<SeedItem<REFEventType>> GetEntities() =>
            new List<SeedItem<REFEventType>>()
            .New(new REFEventType
            {
                InternalRef = "ach-updated",
                Title = "Achievement Updated",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "note-added",
                Title = "Note Added",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "ach-summary-generated",
                Title = "Achievement Summary Generated",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "note-updated",
                Title = "Note Updated",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "users-provisioned",
                Title = "Users Provisioned",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "support-ticket-created",
                Title = "Support Ticket Created",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "password-reset-requested",
                Title = "Password Reset Requested",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "password-reset-confirmation",
                Title = "Password Reset Completed",
                Active = true
            })
            .New(new REFEventType
            {
                InternalRef = "ach-summary-report",
                Title = "Achievement Summary Report",
                Active = true
            })
            ;
    }
}

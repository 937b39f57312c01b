/*
 * Supplies the seed rows for SYSRule, each tying one event type to a rule that is Immediate and
 * System-typed, keyed by Id and written with explicit ids 1 to 11. No event type id is written
 * here: GetEntities first reads each one from the database through db, the AttainDbContext the
 * context-aware base class supplies, matching it by InternalRef. Rules 6 and 11 take their ids
 * from public constants, and the rest use literal numbers.
 */
using System.Linq.Expressions;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

/// <summary>
/// Exported as an ISeedDataProvider and given the Rules seeder priority. GetEntities needs the
/// REFEventType rows to be present whenever it runs.
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Rules)]
public class SYSRuleSeedDataProvider : SeedDataProviderWithContextBase<SYSRule, AttainDbContext>
{
    /// <summary>
    /// Id of the rule seeded for the "users-provisioned" event. It is public, so the number can be
    /// named from outside this class.
    /// </summary>
    public const int UsersProvisionedRuleId = 6;

    /// <summary>
    /// Id of the rule seeded for the "ach-summary-report" event, the last rule in the list.
    /// </summary>
    public const int AchSummaryReportRuleId = 11;
    /// <summary>
    /// Id is the key selector, so the Update calls below name their rules by the integer id.
    /// </summary>
    public SYSRuleSeedDataProvider()
        : base(x => x.Id)
    {
    }

    /// <summary>
    /// True because each rule's Id is set explicitly, running 1 through 11 with no gaps.
    /// </summary>
    protected override bool RequiresIdentityInsert => true;

    /// <summary>
    /// All nine lookups run before the list is built, because each rule needs its event type's Id.
    /// </summary>
    public override IList<SeedItem<SYSRule>> GetEntities()
    {
        // Each lookup is a separate query and returns null when no REFEventType has that
        // InternalRef. Reading .Id from such a null in the list below throws a
        // NullReferenceException, so all nine event types must already be in the database.
        var achUpdatedEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "ach-updated");
        var noteAddedEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "note-added");
        var achSummaryGenerated = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "ach-summary-generated");
        var noteUpdatedEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "note-updated");
        var usersCreatedEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "users-provisioned");
        var supportTicketCreatedEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "support-ticket-created");
        var userPasswordResetRequestedEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "password-reset-requested");
        var userPasswordResetConfirmationEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "password-reset-confirmation");
        var achSummaryReportEvent = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "ach-summary-report");

        // Rules 1 and 2 both use the "ach-updated" event and differ only in EventCondition: a JSON
        // array with one Key/Value pair, Key "Status", whose Value is "3" for rule 1 and "2" for
        // rule 2. The Update entries for rules 1, 2, 3 and 5 set Type to System, the value their
        // New entries already give. Rules 4 and 6 to 11 have no Update entry.
        return new List<SeedItem<SYSRule>>()
            .New(
                new SYSRule()
                {
                    Id = 1,
                    EventTypeId = achUpdatedEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System,
                    EventCondition = @"[{""Key"":""Status"",""Value"":""3""}]"
                }
            )
            .Update(1, r => { r.Type = RuleType.System; })
            .New(
                new SYSRule()
                {
                    Id = 2,
                    EventTypeId = achUpdatedEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System,
                    EventCondition = @"[{""Key"":""Status"",""Value"":""2""}]"
                }
            )
            .Update(2, r => { r.Type = RuleType.System; })
            .New(
                new SYSRule()
                {
                    Id = 3,
                    EventTypeId = noteAddedEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System,
                }
            )
            .Update(3, r => { r.Type = RuleType.System; })
            .New(
                new SYSRule()
                {
                    Id = 4,
                    EventTypeId = achSummaryGenerated.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System
                }
            )
            .New(
                new SYSRule()
                {
                    Id = 5,
                    EventTypeId = noteUpdatedEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System,
                }
            )
            .Update(5, r => { r.Type = RuleType.System; })
            .New(
                new SYSRule()
                {
                    Id = UsersProvisionedRuleId,
                    EventTypeId = usersCreatedEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System
                }
            )
            .New(
                new SYSRule()
                {
                    Id = 7,
                    EventTypeId = supportTicketCreatedEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System
                }
            )
            .New(
                new SYSRule()
                {
                    Id = 8,
                    EventTypeId = userPasswordResetRequestedEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System
                }
            )
            .New(
                new SYSRule()
                {
                    Id = 9,
                    EventTypeId = userPasswordResetConfirmationEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System
                }
            )
            .New(
                new SYSRule()
                {
                    Id = 10,
                    EventTypeId = userPasswordResetRequestedEvent.Id,
                    Immediate = true,
                    // Repeats rule 8 (the same event, actions and recipients): active, every reset sent its mail twice.
                    Active = false,
                    Type = RuleType.System
                }
            )
            .New(
                new SYSRule()
                {
                    Id = AchSummaryReportRuleId,
                    EventTypeId = achSummaryReportEvent.Id,
                    Immediate = true,
                    Active = true,
                    Type = RuleType.System
                }
            );
    }
}

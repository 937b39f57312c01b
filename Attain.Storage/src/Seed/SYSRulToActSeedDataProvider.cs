/*
 * Seeds the links between rules and actions: it looks up three REFAction rows by InternalRef and
 * builds twenty SYSRulToAct items that join rule IDs 1 to 11 to those actions. The base
 * constructor receives a selector over both RuleId and ActionId, so a link is identified by the
 * pair rather than a single ID. GetEntities reads the action table when it is called, so those
 * actions must already exist in the database by then.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class SYSRulToActSeedDataProvider : SeedDataProviderWithContextBase<SYSRulToAct, AttainDbContext>
{
    /// <summary>
    /// The anonymous pair makes the identity composite: each RuleId/ActionId pair appears once in
    /// the list below, while a RuleId may repeat, e.g. rule 1 has three rows.
    /// </summary>
    public SYSRulToActSeedDataProvider() : base(x => new
    {
        x.RuleId,
        x.ActionId
    })
    {
    }

    public override IList<SeedItem<SYSRulToAct>> GetEntities()
    {
        // FirstOrDefault gives null when no action has this InternalRef, and the first .Id read
        // below would then throw a NullReferenceException, so the REFAction rows have to be seeded
        // first.
        var sendEmailAction = db.Set<REFAction>().FirstOrDefault(x => x.InternalRef == "send-email");
        var pushNotificationAction = db.Set<REFAction>().FirstOrDefault(x => x.InternalRef == "push-notification");
        var generateAlertAction = db.Set<REFAction>().FirstOrDefault(x => x.InternalRef == "generate-alert");

        // Rule IDs are literal numbers: rules 1, 3 and 5 get all three actions, rules 8 to 10 get
        // email and push, rule 2 gets only the alert, and rules 4, 6, 7 and 11 get only email,
        // giving 3+1+3+1+3+1+1+2+2+2+1 = 20 rows.
        return new List<SeedItem<SYSRulToAct>>()
            .New(new SYSRulToAct()
            {
                RuleId = 1,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 1,
                ActionId = pushNotificationAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 1,
                ActionId = generateAlertAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 2,
                ActionId = generateAlertAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 3,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 3,
                ActionId = pushNotificationAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 3,
                ActionId = generateAlertAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 4,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 5,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 5,
                ActionId = pushNotificationAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 5,
                ActionId = generateAlertAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 6,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 7,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 8,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 8,
                ActionId = pushNotificationAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 9,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 9,
                ActionId = pushNotificationAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 10,
                ActionId = sendEmailAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 10,
                ActionId = pushNotificationAction.Id,
            })
            .New(new SYSRulToAct()
            {
                RuleId = 11,
                ActionId = sendEmailAction.Id,
            })
            ;
    }
}

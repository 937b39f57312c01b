/*
 * Seeds two integration actions on ServiceNowProjects records whose status field is red. One
 * updates the achievement through the CORAch target and the other creates a note through CORNote.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class ITGActionSeedDataProvider : SeedDataProviderBase<ITGAction>
{
    public ITGActionSeedDataProvider() : base(e => e.Title)
    { }

    public override IList<SeedItem<ITGAction>> GetEntities()
    {
        // TargetValue is JSON. The first sets StatusId to 3; the second carries note text with
        // {Field} and {Value} placeholders, the same names as the Field and Value properties set
        // beside it.
        return new List<SeedItem<ITGAction>>()
            .New(new ITGAction { System = "svcnow", Type = "ServiceNowProjects", Title = "When {Field} field is {Value}, Update Achievement Status To Critical", Field = "status", Value = "red", Action = Contract.Enums.ActionOperand.Simple, Target = "CORAch", TargetValue = "{\"StatusId\":3}" })
            .New(new ITGAction { System = "svcnow", Type = "ServiceNowProjects", Title = "When {Field} field is {Value}, Create Integration Note", Field = "status", Value = "red", Action = Contract.Enums.ActionOperand.Defined, Target = "CORNote", TargetValue = "{\"Description\":\"{Field} of a linked ServiceNow Project has changed to '{Value}'.\"}", TargetParent = "AchToNote.AchId" });
    }
}

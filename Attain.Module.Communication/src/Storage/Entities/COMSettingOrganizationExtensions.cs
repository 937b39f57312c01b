/*
 * Maps an organization-level communication setting entity to the shared CommunicationSettingModel,
 * with the Organization scope set and OrgId and Customizable copied. AccId is left at its default.
 */
using Attain.Module.Communication.Contract;

namespace Attain.Module.Communication.Storage.Entities;

public static class COMSettingOrganizationExtensions
{
    public static CommunicationSettingModel ToModel(this COMSettingOrganization entity) => new()
    {
        Scope = CommunicationSettingScope.Organization,
        Id = entity.Id,
        OrgId = entity.OrgId,
        Type = entity.Type,
        ActionId = entity.ActionId,
        Customizable = entity.Customizable,
        Mute = entity.Mute,
        RuleId = entity.RuleId,
        ScheduleId = entity.ScheduleId,
        TimeframeId = entity.TimeframeId,
    };
}

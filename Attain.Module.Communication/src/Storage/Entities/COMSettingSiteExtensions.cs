/*
 * Maps a site-level communication setting entity to the shared CommunicationSettingModel with the
 * Site scope set. Neither AccId nor OrgId is filled, but Customizable is copied.
 */
using Attain.Module.Communication.Contract;

namespace Attain.Module.Communication.Storage.Entities;

public static class COMSettingSiteExtensions
{
    public static CommunicationSettingModel ToModel(this COMSettingSite entity) => new()
    {
        Scope = CommunicationSettingScope.Site,
        Id = entity.Id,
        Type = entity.Type,
        ActionId = entity.ActionId,
        Customizable = entity.Customizable,
        Mute = entity.Mute,
        RuleId = entity.RuleId,
        ScheduleId = entity.ScheduleId,
        TimeframeId = entity.TimeframeId,
    };
}

/*
 * Maps an account-level communication setting entity to the shared CommunicationSettingModel, with
 * the Account scope set and AccountId copied into AccId. Customizable and OrgId are left at their
 * defaults.
 */
using Attain.Module.Communication.Contract;

namespace Attain.Module.Communication.Storage.Entities;

public static class COMSettingAccountExtensions
{
    public static CommunicationSettingModel ToModel(this COMSettingAccount entity) => new()
    {
        Scope = CommunicationSettingScope.Account,
        Id = entity.Id,
        AccId = entity.AccountId,
        Type = entity.Type,
        ActionId = entity.ActionId,
        Mute = entity.Mute,
        RuleId = entity.RuleId,
        ScheduleId = entity.ScheduleId,
        TimeframeId = entity.TimeframeId,
    };
}

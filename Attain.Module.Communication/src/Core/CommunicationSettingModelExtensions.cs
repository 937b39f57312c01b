/*
 * Maps a CommunicationSettingModel onto the storage entity for its scope: site, organization or
 * account. Each method copies the shared fields and adds only the owner ID of its scope.
 */
using Attain.Contract.Models;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Entities;
using Newtonsoft.Json;
using System;

namespace Attain.Module.Communication.Core
{
    public static class CommunicationSettingModelExtensions
    { 
        /// <summary>
        /// A site setting has no owner ID, so OrgId and AccId are left out.
        /// </summary>
        public static COMSettingSite ToSiteEntity(this CommunicationSettingModel model)
        {
            return new COMSettingSite
            {
                Id = model.Id,
                Customizable = model.Customizable,
                ActionId = model.ActionId,
                Mute = model.Mute,
                RuleId = model.RuleId,
                ScheduleId = model.ScheduleId,
                TimeframeId = model.TimeframeId,
                Type = model.Type
            };
        }

        /// <summary>
        /// A missing OrgId is stored as -1 instead of null.
        /// </summary>
        public static COMSettingOrganization ToOrganizationEntity(this CommunicationSettingModel model)
        {
            return new COMSettingOrganization
            {
                Id = model.Id,
                OrgId = model.OrgId ?? -1,
                Customizable = model.Customizable,
                ActionId = model.ActionId,
                Mute = model.Mute,
                RuleId = model.RuleId,
                ScheduleId = model.ScheduleId,
                TimeframeId = model.TimeframeId,
                Type = model.Type
            };
        }

        /// <summary>
        /// AccId is mapped to AccountId, and -1 when missing; Customizable and Ranges are not
        /// carried over to the account entity.
        /// </summary>
        public static COMSettingAccount ToAccountEntity(this CommunicationSettingModel model)
        {
            return new COMSettingAccount
            {
                Id = model.Id,
                AccountId = model.AccId ?? -1,
                ActionId = model.ActionId,
                Mute = model.Mute,
                RuleId = model.RuleId,
                ScheduleId = model.ScheduleId,
                TimeframeId = model.TimeframeId,
                Type = model.Type
            };
        }
    }
}

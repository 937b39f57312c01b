/*
 * Seeds one global REFSetting, the number of hours after which a new Teams chat webhook
 * subscription expires, and passes InternalRef to SeedDataProviderBase as the key selector.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Attain.Module.Messaging.Storage.Seed;

/// <summary>
/// Seed data provider for REFSetting entities
/// </summary>
[Export(typeof(ISeedDataProvider))]
public class REFSettingSeedDataProvider() : SeedDataProviderBase<REFSetting>(e => e.InternalRef)
{
    /// <summary>
    /// Get entities from seed data
    /// </summary>
    public override IList<SeedItem<REFSetting>> GetEntities()
    {
        // The value is the string "24" while DataType marks it as a Number, so it means 24 hours.
        return new List<SeedItem<REFSetting>>().New(

            new REFSetting
            {
                InternalRef = "ref*msg-teams-chat-webhook-expire",
                DataType = SettingDataType.Number,
                Title = "New Teams Chat Subscription Expire After (hours)",
                Value = "24"
            }
        );
    }
}

/*
 * Supplies default account settings as seed items, with InternalRef given to the base as the key
 * selector. Each entry sets a title, category, text value, data type and display order. Bool
 * settings use "0" or "1", and Number settings are also stored as text. Two Update steps follow
 * their New entries and change a field of that setting: the weekly email template value and the
 * show-inactive order.
 */
#nullable enable

using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Attain.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class AccountDefaultSettingSeedDataProvider : SeedDataProviderBase<AccountDefaultSetting>
{
    /// <summary>
    /// Because InternalRef is the key, renaming one changes which key identifies the item, not only
    /// its label.
    /// </summary>
    public AccountDefaultSettingSeedDataProvider() : base(e => e.InternalRef)
    {

    }

    /// <summary>
    /// Entries are chained through New and Update calls on the list, and each Update names an
    /// InternalRef already given by a New.
    /// </summary>
    public override IList<SeedItem<AccountDefaultSetting>> GetEntities()
    {
        // The template is a JSON string made of a summary name and four section ids. The same
        // variable feeds both the New entry and the Update, so a change here reaches both.
        string weeklyEmailTemplate = @"{""Name"":""ach-summary"",""Sections"":[""ach-your-open"",""ach-1degree-warning-critical"",""ach-1degree-closed14d"",""ach-dir-rep-no-open""]}";

        // Order values group settings by range: layouts in the 100s; achievement and individual
        // settings from 204 to 275; weekly email at 301; synchronization at 402 and 403; security
        // at 501 to 503; user experience at 601; then 999 and 1111 last. The peer view include and
        // exclude lists default to empty strings. The show-inactive Update sets Order to 275, the
        // same value its New entry already holds. The favorite defaults refer to filter favorites
        // by their ids.
        return new List<SeedItem<AccountDefaultSetting>>()
            .New(new AccountDefaultSetting { InternalRef = "general*show-deleted-ach", Title = "Show Deleted", Category = "Achievements", Value = "0", DataType = SettingDataType.Bool, Order = 204 })
            .New(new AccountDefaultSetting { InternalRef = "weekly-email*template", Title = "Template", Category = "Weekly Email", Value = weeklyEmailTemplate, DataType = SettingDataType.String, Order = 301 })
            .Update("weekly-email*template", d => d.Value = weeklyEmailTemplate)

            .New(new AccountDefaultSetting { InternalRef = "sync*customer-data-sync-mode", Title = "Customer Data Synchronization Mode", Category = "Synchronization", Value = "1", DataType = SettingDataType.Number, Order = 402 })
            .New(new AccountDefaultSetting { InternalRef = "sync*customer-data-sync-range", Title = "Customer Data Synchronization Range", Category = "Synchronization", Value = "1", DataType = SettingDataType.Number, Order = 403 })
            .New(new AccountDefaultSetting { InternalRef = "general*approve-popup", Title = "Use Approve Popup", Category = "Achievements", Value = "1", DataType = SettingDataType.Bool, Order = 205 })
            .New(new AccountDefaultSetting { InternalRef = "general*show-inactive-ind", Title = "Show Inactive", Category = "Individuals", Value = "0", DataType = SettingDataType.Bool, Order = 275 })
            .Update("general*show-inactive-ind", d => d.Order = 275)
            .New(new AccountDefaultSetting { InternalRef = "general*default-ach-favorite", Title = "Default Achievement Favorite", Category = "Achievements", Value = "achMyAch", DataType = SettingDataType.String, Order = 206 })
            .New(new AccountDefaultSetting { InternalRef = "nested*layout-mode", Title = "Nested Layout Mode", Category = "Layouts", Value = "nested*l1-items-no-forced", DataType = SettingDataType.String, Order = 103 })
            .New(new AccountDefaultSetting { InternalRef = "rgraph*layout-mode", Title = "Rgraph Layout Mode", Category = "Layouts", Value = "rgraph*individual-items", DataType = SettingDataType.String, Order = 104 })
            .New(new AccountDefaultSetting { InternalRef = "security*peer-view-access", Title = "Peer View Access", Category = "Security", Value = "0", DataType = SettingDataType.Bool, Order = 501 })
            .New(new AccountDefaultSetting { InternalRef = "security*peer-view-access-includes", Title = "Peer View Access Included Individuals", Category = "Security", Value = "", DataType = SettingDataType.String, Order = 502 })
            .New(new AccountDefaultSetting { InternalRef = "security*peer-view-access-excludes", Title = "Peer View Access Excluded Individuals", Category = "Security", Value = "", DataType = SettingDataType.String, Order = 503 })
            .New(new AccountDefaultSetting { InternalRef = "achdetail*description-under-title", Title = "Show Description Under Title", Category = "Achievement Detail", Value = "0", DataType = SettingDataType.Bool, Order = 225 })
            .New(new AccountDefaultSetting { InternalRef = "general*ux-animations", Title = "User Interface Animations", Category = "User Experience", Value = "1", DataType = SettingDataType.Bool, Order = 601 })
            .New(new AccountDefaultSetting { InternalRef = "detail*expand-empty-sections", Title = "Expand Empty Sections in Detail", Category = "Achievements", Value = "1", DataType = SettingDataType.Bool, Order = 211 })
            .New(new AccountDefaultSetting { InternalRef = "general*new-ui", Title = "New UI", Category = "UI", Value = "0", DataType = SettingDataType.Bool, Order = 999 })
            .New(new AccountDefaultSetting { InternalRef = "general*release-mode", Title = "Release Mode", Category = "Version 7", Value = "0", DataType = SettingDataType.Number, Order = 1111 })

            .New(new AccountDefaultSetting { InternalRef = "ach*fav-default-list", Title = "Default List Layout Favorite", Category = "Achievements Filter Favorites", Value = "achMyActiveAchThisFY", DataType = SettingDataType.String, Order = 250 })
            .New(new AccountDefaultSetting { InternalRef = "ach*fav-default-preview", Title = "Default Preview Layout Favorite", Category = "Achievements Filter Favorites", Value = "achMyActiveAchThisFY", DataType = SettingDataType.String, Order = 251 })
            .New(new AccountDefaultSetting { InternalRef = "ach*fav-default-network", Title = "Default Network Layout Favorite", Category = "Achievements Filter Favorites", Value = "achMyActiveAchThisFY", DataType = SettingDataType.String, Order = 252 })
            .New(new AccountDefaultSetting { InternalRef = "ach*fav-default-nested", Title = "Default Nested Layout Favorite", Category = "Achievements Filter Favorites", Value = "achMyActiveAchThisFY", DataType = SettingDataType.String, Order = 253 })
            .New(new AccountDefaultSetting { InternalRef = "ach*fav-default-graphical", Title = "Default Graphical Layout Favorite", Category = "Achievements Filter Favorites", Value = "achMyActiveAchThisFY", DataType = SettingDataType.String, Order = 254 })
            .New(new AccountDefaultSetting { InternalRef = "ach*fav-default-matrix", Title = "Default X-Matrix Layout Favorite", Category = "Achievements Filter Favorites", Value = "achMyActiveAchThisFY", DataType = SettingDataType.String, Order = 255 })
            .New(new AccountDefaultSetting { InternalRef = "ach*fav-default-link", Title = "Default Linking Filter Favorite", Category = "Achievements", Value = "achMyActiveAchThisFY", DataType = SettingDataType.String, Order = 210 })
            .New(new AccountDefaultSetting { InternalRef = "ach*fav-keep-filters", Title = "Keep Existing Filters When Changing Layouts", Category = "Achievements Filter Favorites", Value = "1", DataType = SettingDataType.Bool, Order = 265 });
    }
}

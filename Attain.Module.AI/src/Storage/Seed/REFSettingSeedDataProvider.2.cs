/*
 * Supplies the module's configuration rows to seeding, one REFSetting for each label in
 * AiSettingRefs. Each row has an InternalRef, a DataType, a display title and a default value
 * stored as text. GetAiSetting later finds these rows by InternalRef, so both lists must use the
 * same strings.
 */
using System.Collections.Generic;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
{
    /// <summary>
    /// Rows are keyed by InternalRef rather than by a numeric Id, and unlike the other two seed
    /// providers this one does not override RequiresIdentityInsert.
    /// </summary>
    public REFSettingSeedDataProvider() : base(e => e.InternalRef)
    {
    }

    /// <summary>
    /// Returns seventeen rows, one for each field of AiSettingRefs and in the same order, so a new
    /// setting needs an entry in both places.
    /// </summary>
    public override IList<SeedItem<REFSetting>> GetEntities()
    {
        // Every Value is text whatever its DataType. The enabled flag is the Boolean text 0, so
        // the module starts switched off, and the safe-input-tokens limit is the Integer text
        // 110000; all other rows are String. The endpoint and API key defaults equal the host and
        // key of deployments 7 through 10 in the deployment seed.
        return new List<SeedItem<REFSetting>>()
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-enabled",
                DataType = SettingDataType.Boolean,
                Title = "AI Module Enabled",
                Value = "0"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-endpoint",
                DataType = SettingDataType.String,
                Title = "AI Module Endpoint URL",
                Value = "https://openai-primary.example/"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-apikey",
                DataType = SettingDataType.String,
                Title = "AI Module API Key",
                Value = "{api-key-7}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-deliverable-assistant",
                DataType = SettingDataType.String,
                Title = "Deliverable Assistant ID",
                Value = "{assistant-id}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-chat-deployment",
                DataType = SettingDataType.String,
                Title = "AI Model Deployment Name",
                Value = "gpt-4o-mini"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-google-search-apikey",
                DataType = SettingDataType.String,
                Title = "AI Module Google Search API Key",
                Value = "{google-search-api-key}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-google-search-engineid",
                DataType = SettingDataType.String,
                Title = "AI Module Google Search Engine ID",
                Value = "{google-search-engine-id}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-bing-search-apikey",
                DataType = SettingDataType.String,
                Title = "AI Module Bing Search API Key",
                Value = ""
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-foundry-subscription-id",
                DataType = SettingDataType.String,
                Title = "AI Foundry Subscription ID",
                Value = "{subscription-id}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-foundry-resource-group",
                DataType = SettingDataType.String,
                Title = "AI Foundry Resource Group",
                Value = "openai-primary"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-foundry-account-name",
                DataType = SettingDataType.String,
                Title = "AI Foundry Account Name",
                Value = "openai-primary"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-foundry-api-version",
                DataType = SettingDataType.String,
                Title = "AI Foundry API Version",
                Value = "2025-01-01-preview"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-foundry-client-id",
                DataType = SettingDataType.String,
                Title = "AI Foundry Client ID",
                Value = "{client-id}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-foundry-tenant-id",
                DataType = SettingDataType.String,
                Title = "AI Foundry Tenant ID",
                Value = "{tenant-id}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-foundry-client-secret",
                DataType = SettingDataType.String,
                Title = "AI Foundry Client Secret",
                Value = "{client-secret}"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-safe-input-tokens",
                DataType = SettingDataType.Integer,
                Title = "AI Module Safe Input Tokens",
                Value = "110000"
            })
            .New(new REFSetting
            {
                InternalRef = "ref*ai-module-embedding-deployment",
                DataType = SettingDataType.String,
                Title = "AI Module Embedding Deployment Name",
                Value = "text-embedding-3-small"
            });
    }
}

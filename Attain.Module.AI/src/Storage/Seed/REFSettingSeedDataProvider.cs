using System.Linq.Expressions;
using Attain.Core.Contract.Services;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Contract.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Storage.Seed;

/// <summary>
/// Provides seed data for the REFSetting entity.
/// This class defines the initial configuration settings that should be loaded into the database.
/// </summary>
[Export(typeof(ISeedDataProvider))]
public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="REFSettingSeedDataProvider"/> class.
    /// Configures the unique key expression for the setting.
    /// </summary>
    public REFSettingSeedDataProvider() : base(e => e.InternalRef)
    {
    }

    /// <summary>
    /// Gets the list of seed entities to be added to the database.
    /// </summary>
    /// <returns>A list of <see cref="SeedItem{REFSetting}"/> containing the settings definitions.</returns>
    public override IList<SeedItem<REFSetting>> GetEntities() => new List<SeedItem<REFSetting>>()
        .New(new REFSetting { InternalRef = "ref*ai-module-enabled", DataType = SettingDataType.Bool, Title = "AI Module Enabled", Value = "0" })

        .New(new REFSetting { InternalRef = "ref*ai-module-endpoint", DataType = SettingDataType.String, Title = "AI Module Endpoint URL", Value = "https://ai-resource.example/"})
        .New(new REFSetting { InternalRef = "ref*ai-module-apikey", DataType = SettingDataType.Password, Title = "AI Module API Key", Value = "<AI_API_KEY>" })
        .Update("ref*ai-module-apikey", x => x.DataType = SettingDataType.Password)
        
        .New(new REFSetting { InternalRef = "ref*ai-module-deliverable-assistant", DataType = SettingDataType.String, Title = "Deliverable Assistant ID", Value = "<ASSISTANT_ID>"})
        
        .New(new REFSetting { InternalRef = "ref*ai-module-chat-deployment", DataType = SettingDataType.String, Title = "AI Model Deployment Name", Value = "gpt-4o-mini" })


        .New(new REFSetting { InternalRef = "ref*ai-module-google-search-apikey", DataType = SettingDataType.Password, Title = "AI Module Google Search API Key", Value = "<GOOGLE_SEARCH_API_KEY>" })
        .Update("ref*ai-module-google-search-apikey", x => x.DataType = SettingDataType.Password)
        .New(new REFSetting { InternalRef = "ref*ai-module-google-search-engineid", DataType = SettingDataType.String, Title = "AI Module Google Search Engine ID", Value = "<GOOGLE_SEARCH_ENGINE_ID>" })
        
        .New(new REFSetting { InternalRef = "ref*ai-module-bing-search-apikey", DataType = SettingDataType.Password, Title = "AI Module Bing Search API Key", Value = "" })
        .Update("ref*ai-module-bing-search-apikey", x => x.DataType = SettingDataType.Password)
        
        //AI Foundry Configuration
        .New(new REFSetting { InternalRef = "ref*ai-module-foundry-subscription-id", DataType = SettingDataType.String, Title = "AI Foundry Subscription ID", Value = "<SUBSCRIPTION_ID>" })
        .New(new REFSetting { InternalRef = "ref*ai-module-foundry-resource-group", DataType = SettingDataType.String, Title = "AI Foundry Resource Group", Value = "Gandalf" })
        .New(new REFSetting { InternalRef = "ref*ai-module-foundry-account-name", DataType = SettingDataType.String, Title = "AI Foundry Account Name", Value = "Gandalf" })
        .New(new REFSetting { InternalRef = "ref*ai-module-foundry-api-version", DataType = SettingDataType.String, Title = "AI Foundry API Version", Value = "2025-01-01-preview" })
        .New(new REFSetting { InternalRef = "ref*ai-module-foundry-client-id", DataType = SettingDataType.String, Title = "AI Foundry Client ID", Value = "<CLIENT_ID>" })
        .New(new REFSetting { InternalRef = "ref*ai-module-foundry-tenant-id", DataType = SettingDataType.String, Title = "AI Foundry Tenant ID", Value = "<TENANT_ID>" })
        .New(new REFSetting { InternalRef = "ref*ai-module-foundry-client-secret", DataType = SettingDataType.Password, Title = "AI Foundry Client Secret", Value = "<CLIENT_SECRET>" })
        .Update("ref*ai-module-foundry-client-secret", x => x.DataType = SettingDataType.Password)
        
        // Performance & Scale Optimization Settings
        .New(new REFSetting { InternalRef = "ref*ai-module-safe-input-tokens", DataType = SettingDataType.Number, Title = "AI Module Safe Input Tokens", Value = "110000" })
        .New(new REFSetting { InternalRef = "ref*ai-module-embedding-deployment", DataType = SettingDataType.String, Title = "AI Module Embedding Deployment Name", Value = "text-embedding-3-small" });
}

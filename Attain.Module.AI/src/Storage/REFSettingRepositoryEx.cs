/*
 * Reads module configuration from the REFSetting table by selecting a key from a fixed set of
 * label strings, so callers do not write the string themselves. GetAiSetting compiles the
 * selector, runs it against one shared AiSettingRefs instance to get the label, and passes that
 * label to GetSetting for the typed value. Each label equals an InternalRef seeded by
 * REFSettingSeedDataProvider.
 */
using Attain.Contract.Enums;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Storage
{
    public static class REFSettingRepositoryEx
    {
        /// <summary>
        /// Gets an AI-related setting value cast to a specific type.
        /// Uses AI module setting constants for better discoverability.
        /// </summary>
        /// <typeparam name="TType">The type to cast the setting value to</typeparam>
        /// <param name="set">The database set of settings</param>
        /// <param name="labelExpression">Expression selecting the AI setting key (e.g., r => r.AiModuleEnabled)</param>
        /// <returns>The setting value cast to the specified type</returns>
        public static TType GetAiSetting<TType>(this DbSet<REFSetting> set, System.Linq.Expressions.Expression<System.Func<AiSettingRefs, string>> labelExpression)
        {
            // The selector is compiled on every call. For example, r => r.AiModuleSafeInputTokens
            // yields the safe-input-tokens label. The seed stores that row as the text 110000 with
            // DataType Integer, so a caller would ask for it with TType int.
            var label = labelExpression.Compile().Invoke(Refs);
            return set.GetSetting<TType>(label);
        }

        /// <summary>
        /// The single instance that every selector is evaluated against; the label strings come
        /// from its field initializers.
        /// </summary>
        static readonly AiSettingRefs Refs  = new AiSettingRefs();

        /// <summary>
        /// Each label must match, character for character, the InternalRef used when seeding;
        /// otherwise GetSetting is asked for a key that was never seeded.
        /// </summary>
        public class AiSettingRefs
        {
            public string AiModuleEnabled = "ref*ai-module-enabled";
            public string AiModuleEndpoint = "ref*ai-module-endpoint";
            public string AiModuleApiKey = "ref*ai-module-apikey";
            public string AiModuleDeliverablesQualityAdvisor = "ref*ai-module-deliverable-assistant";
            public string AiModuleChatDeployment = "ref*ai-module-chat-deployment";
            public string AiModuleGoogleSearchApiKey = "ref*ai-module-google-search-apikey";
            public string AiModuleGoogleSearchEngineId = "ref*ai-module-google-search-engineid";
            public string AiModuleBingSearchApiKey = "ref*ai-module-bing-search-apikey";
            public string AiFoundrySubscriptionId = "ref*ai-module-foundry-subscription-id";
            public string AiFoundryResourceGroup = "ref*ai-module-foundry-resource-group";
            public string AiFoundryAccountName = "ref*ai-module-foundry-account-name";
            public string AiFoundryApiVersion = "ref*ai-module-foundry-api-version";
            public string AiFoundryClientId = "ref*ai-module-foundry-client-id";
            public string AiFoundryTenantId = "ref*ai-module-foundry-tenant-id";
            public string AiFoundryClientSecret = "ref*ai-module-foundry-client-secret";
            public string AiModuleSafeInputTokens = "ref*ai-module-safe-input-tokens";
            public string AiModuleEmbeddingDeployment = "ref*ai-module-embedding-deployment";
        }
    }
}

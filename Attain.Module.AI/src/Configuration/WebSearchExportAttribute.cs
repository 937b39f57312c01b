/*
 * Class-only attribute carrying a single search engine name-and-mode string, exposed through
 * IWebSearchExportMetadata; a class can have at most one, and subclasses do not inherit it.
 */
using System;

namespace Attain.Module.AI.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class WebSearchExportAttribute : Attribute, IWebSearchExportMetadata
    {
        public string SearchEngineInfo { get; }

        public WebSearchExportAttribute(string engineNameAndMode)
        {
            // Null, empty or whitespace-only input is rejected at construction, so
            // SearchEngineInfo is never blank.
            if (string.IsNullOrWhiteSpace(engineNameAndMode))
                throw new ArgumentException("Search engine name and mode cannot be null or whitespace.", nameof(engineNameAndMode));

            this.SearchEngineInfo = engineNameAndMode;
        }
    }
}

namespace Attain.Module.AI.Configuration
{
    /// <summary>
    /// Metadata of a web search export: the search engine name and mode (e.g. "OpenAI - On").
    /// </summary>
    public interface IWebSearchExportMetadata
    {
        string SearchEngineInfo { get; }
    }
}

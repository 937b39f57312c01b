// Stands in for RaptorDB's IRaptorDB (RaptorDB client interface): only the members the Attain code calls.
namespace RaptorDB
{
    /// <summary>A document store: saves and fetches documents by their Guid.</summary>
    public interface IRaptorDB
    {
        /// <summary>Saves the document under the id; true when it was stored.</summary>
        bool Save<T>(Guid docID, T document);

        /// <summary>The document stored under the id, or null (default) when there is none.</summary>
        T Fetch<T>(Guid docID);
    }
}

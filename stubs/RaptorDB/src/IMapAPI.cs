// Stands in for RaptorDB's IMapAPI (what a view's mapper uses to emit its rows): only the members the Attain code calls.
namespace RaptorDB
{
    public interface IMapAPI
    {
        /// <summary>Emits one row of the view for the document; the values follow the order of the schema's columns.</summary>
        void Emit(Guid docid, params object[] data);
    }
}

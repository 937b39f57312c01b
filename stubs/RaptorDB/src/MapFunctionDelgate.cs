// Stands in for RaptorDB's MapFunctionDelgate (the mapper of a view; the name is spelled as in RaptorDB).
namespace RaptorDB
{
    public delegate void MapFunctionDelgate<V>(IMapAPI api, Guid docid, V doc);
}

// Stands in for RaptorDB's RDBSchema (the base of a view's row schema: every row carries its document id).
namespace RaptorDB
{
    public abstract class RDBSchema
    {
        public Guid docid;
    }
}

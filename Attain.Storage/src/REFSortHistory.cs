/*
 * History row holding sort fields; SetRecordId copies the given record id into Id.
 */
using Attain.Storage.Contract;

namespace Attain.Storage;

public class REFSortHistory : History
{
    public int Id { get; set; }
    public int InternalRef { get; set; }
    public string Title { get; set; }
    public bool Active { get; set; }
    public bool Default { get; set; }
    public int Order { get; set; }
    public int SubjectId { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}

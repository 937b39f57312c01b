/*
 * History row for resource bytes; SetRecordId stores the given id in Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class HelpResourceDataHistory : SharedHistory
{
    public int Id { get; set; }
    public byte[] Data { get; set; }
    public override void SetRecordId(int id)
    {
        Id = id;
    }
}

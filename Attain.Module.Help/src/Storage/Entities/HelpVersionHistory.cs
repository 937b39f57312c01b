/*
 * Snapshot row for a version string, with SetRecordId storing the given id in Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class HelpVersionHistory : SharedHistory
{
    public int Id { get; set; }
    public string AttainVersion { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}

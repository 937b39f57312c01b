/*
 * Versioned holder of a resource's raw bytes. Its history copy gets the same byte array reference,
 * not a clone.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class HelpResourceData : SharedVersionableWithHistory<HelpResourceDataHistory>
{
    public int Id { get; set; }
    public byte[] Data { get; set; }
    
    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(HelpResourceDataHistory history)
    {
        history.Data = Data;
    }
}

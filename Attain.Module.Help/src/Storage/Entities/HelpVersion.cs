using Attain.Storage.Contract;
using System;

namespace Attain.Module.Help.Storage.Entities;

public class HelpVersion : SharedVersionableWithHistory<HelpVersionHistory>
{
    public int Id { get; set; }
    
    /// <summary>
    /// Version of the Attain system (version of backoffice/web api). 
    /// </summary>
    public string AttainVersion { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(HelpVersionHistory history)
    {
        history.AttainVersion = AttainVersion;
    }
}

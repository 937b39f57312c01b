/*
 * Defines a network, optionally scoped to a workspace, with string-valued Settings and Viewport,
 * plus the AchNetworkEdge rows that belong to a network and a history snapshot. OnCreateHistory
 * copies every column except Viewport, which has no property in AchNetworkHistory, so Viewport
 * changes leave no history. AchNetworkEdge derives from Versionable and has no history type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AchNetwork : VersionableWithHistory<AchNetworkHistory>
{
    public override int Id { get; set; }

    public string Title { get; set; }
    public string Description { get; set; }

    [ForeignKey(nameof(Workspace))]
    public int? WorkspaceId { get; set; }

    public bool Active { get; set; }

    public string Settings { get; set; }

    public string Viewport { get; set; }

    public virtual CORWorkspace Workspace { get; set; }


    public override int GetRecordId()
    {
        return Id;
    }

    protected override void OnCreateHistory(AchNetworkHistory history)
    {
        history.Id = Id;
        history.Title = Title;
        history.Description = Description;
        history.WorkspaceId = WorkspaceId;
        history.Active = Active;
        history.Settings = Settings;
    }
}

public class AchNetworkEdge : Versionable
{
    public override int Id { get; set; }

    [ForeignKey("Network")]
    public int NetworkId { get; set; } = 0;

    public virtual AchNetwork Network { get; set; }

    /// <summary>
    /// LinkKind and LinkId are plain ints with no foreign-key attribute, so nothing here constrains
    /// which row LinkId names.
    /// </summary>
    public int LinkKind { get; set; }
    public int LinkId { get; set; }
    public bool Stubbed { get; set; }
    public string Points { get; set; }
    public string Style { get; set; }
}

public class AchNetworkHistory : History
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int? WorkspaceId { get; set; }
    public bool Active { get; set; }
    public string Settings { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}

namespace Attain.Contract.Models;

public class GraphicalNodeModel
{
    public string id { get; set; }

    /// <summary>
    /// Database ID. It's an 'extra' added by GraphicalService.ToNode.
    /// </summary>
    public int itemId { get; set; }

    public string name { get; set; }

    public string type { get; set; }

    /// <summary>
    /// For nested ach. Indicates whether the node is from the current page.
    /// </summary>
    public bool contextual { get; set; }

    /// <summary>
    /// For nested ach. Indicates whether the viewer is allowed to view the node.
    /// </summary>
    public bool restricted { get; set; }

    public GraphicalNodeDataModel data { get; set; }

    public GraphicalNodeModel[] children { get; set; }

    public string[] adjacencies { get; set; }

    public override bool Equals(object obj)
    {
        GraphicalNodeModel other = obj as GraphicalNodeModel;
        if (other == null) return false;
        return (id ?? string.Empty).Equals(other.id ?? string.Empty);
    }

    public override int GetHashCode()
    {
        return id?.GetHashCode() ?? string.Empty.GetHashCode();
    }
}

namespace Attain.Contract.Models;

/// <summary>
/// Short for "GRAPHICAL NODE DATA MODEL"
/// </summary>
public class GraphicalNodeDataModel
{
    public int id { get; set; }
    public string color { get; set; }
    public string type { get; set; }
    public bool contextual { get; set; }
    public bool restricted { get; set; }
}

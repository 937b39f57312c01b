namespace Attain.Module.AI.Contract.Models;

public class AvailableToolModel
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public object Parameters { get; set; } // Function calling schema for AI tool
}

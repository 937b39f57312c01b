/*
 * Records one tool call: its id, a type defaulting to "function", the function name, argument and
 * result strings, and an optional duration.
 */
namespace Attain.Module.AI.Contract.Models;

public class ChatToolCallModel
{
    public string Id { get; set; } = string.Empty;
    public string Type { get; set; } = "function";
    public string FunctionName { get; set; } = string.Empty;
    public string Arguments { get; set; }
    public string Result { get; set; }
    public TimeSpan? Duration { get; set; }
}

/*
 * Forces the model to call the one tool a message plainly asks for: my notifications, a recall of
 * an earlier chat, or a named person lookup (NotificationsIntent, ChatRecallIntent,
 * IndividualLookupIntent). The choice is set on the options for one request only; Release puts the
 * choice back to the model's own.
 */
using OpenAI.Chat;

namespace Attain.Module.AI.Core.Utility;

public static class ForcedToolChoice
{
    /// <summary>
    /// Sets the options' tool choice to the tool the message asks for, when that tool is offered,
    /// and returns its name; returns null and leaves the options unchanged otherwise.
    /// </summary>
    public static string Apply(ChatCompletionOptions options, string message)
    {
        if (options == null || options.Tools.Count == 0)
            return null;

        string toolName = NotificationsIntent.Asks(message) ? NotificationsIntent.ToolName
            : ChatRecallIntent.Asks(message) ? ChatRecallIntent.ToolName
            : IndividualLookupIntent.Asks(message) ? IndividualLookupIntent.ToolName
            : null;

        if (toolName == null || !options.Tools.Any(t => t.FunctionName == toolName))
            return null;

        options.ToolChoice = ChatToolChoice.CreateFunctionChoice(toolName);
        return toolName;
    }

    /// <summary>Returns the tool choice to the model.</summary>
    public static void Release(ChatCompletionOptions options)
    {
        if (options != null)
            options.ToolChoice = null;
    }
}

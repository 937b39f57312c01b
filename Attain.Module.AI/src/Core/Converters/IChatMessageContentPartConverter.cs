using System.Collections.Generic;
using System.Threading.Tasks;
using Attain.Module.AI.Storage;
using OpenAI.Chat;

namespace Attain.Module.AI.Core.Converters;

/// <summary>
/// Turns a chat attachment into message content parts (text, images) the model can read. Callers
/// pick the converters whose file types (extension, without the dot) or content types match the
/// attachment and take the first one that returns parts.
/// </summary>
public interface IChatMessageContentPartConverter
{
    string[] SupportedFileTypes { get; }

    string[] SupportedContentTypes { get; }

    /// <summary>Converts the attachment; <paramref name="content"/> is text to put ahead of the converted text.</summary>
    Task<IEnumerable<ChatMessageContentPart>> ConvertAsync(GAIChatAttachment attachment, string content);
}

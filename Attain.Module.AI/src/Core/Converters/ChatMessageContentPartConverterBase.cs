using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Attain.Contract.Logging;
using Attain.Module.AI.Storage;
using OpenAI.Chat;

namespace Attain.Module.AI.Core.Converters;

/// <summary>
/// Shared base of the attachment converters: holds the log and runs <see cref="OnConvertAsync"/>,
/// logging a failure and returning no parts, so the caller falls back to the next converter or
/// the raw data.
/// </summary>
public abstract class ChatMessageContentPartConverterBase : IChatMessageContentPartConverter
{
    protected ChatMessageContentPartConverterBase(ILog log)
    {
        Log = log;
    }

    protected ILog Log { get; }

    public abstract string[] SupportedFileTypes { get; }

    public abstract string[] SupportedContentTypes { get; }

    public abstract Task<IEnumerable<ChatMessageContentPart>> OnConvertAsync(GAIChatAttachment attachment, string content);

    public async Task<IEnumerable<ChatMessageContentPart>> ConvertAsync(GAIChatAttachment attachment, string content)
    {
        try
        {
            return await OnConvertAsync(attachment, content);
        }
        catch (Exception ex)
        {
            Log?.Error(ex, "{0} failed on attachment '{1}'", GetType().Name, attachment?.FileName);
            return null;
        }
    }
}

/*
 * Exposes file-to-markdown conversion as the transient IMarkdownConverter service by passing the
 * bytes and extension to MarkItDownStreamConverter.
 */
using Attain.Module.AI.Contract.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Converters
{
    [Export(typeof(IMarkdownConverter), DependencyScope.Transient)]
    public class MarkdownConverterService : IMarkdownConverter
    {
        public Task<string> ConvertFileToMarkdownAsync(byte[] documentBytes, string inputExtension)
        {
            return MarkItDownStreamConverter.ConvertFileToMarkdownAsync(documentBytes, inputExtension);
        }
    }
}

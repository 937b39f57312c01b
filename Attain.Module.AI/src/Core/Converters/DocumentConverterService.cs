/*
 * Exposes Office document-to-markdown extraction through the IDocumentConverter service,
 * registered with transient scope. Each method passes its arguments unchanged to the matching
 * DocumentFormatOpenXmlConverter method and returns that task as is. The Word and PowerPoint
 * variants also hand over the caller's images list.
 */
using Attain.Module.AI.Contract.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Converters
{
    [Export(typeof(IDocumentConverter), DependencyScope.Transient)]
    public class DocumentConverterService : IDocumentConverter
    {
        public Task<string> ExtractWordMarkdownWithImagesAsync(byte[] docBytes, List<byte[]> images)
        {
            return DocumentFormatOpenXmlConverter.ExtractWordMarkdownWithImages(docBytes, images);
        }

        public Task<string> ExtractExcelMarkdownAsync(byte[] xlsBytes)
        {
            return DocumentFormatOpenXmlConverter.ExtractExcelMarkdown(xlsBytes);
        }

        public Task<string> ExtractPowerPointMarkdownWithImagesAsync(byte[] pptBytes, List<byte[]> images)
        {
            return DocumentFormatOpenXmlConverter.ExtractPowerPointMarkdownWithImages(pptBytes, images);
        }
    }
}

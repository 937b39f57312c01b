/*
 * Exposes conversions as injectable services, each a thin wrapper over a static converter. Images
 * go to PNG through ImageMagick. Word, Excel and PowerPoint files go to Markdown through
 * DocumentFormatOpenXmlConverter. Office files also go to Markdown through MarkItDown's
 * temporary-file path.
 */
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Module.AI.Core.Converters;

#region ImageConverter Service
[Export(typeof(IImageConverter), DependencyScope.Traveler)]
public class ImageConverterService : IImageConverter
{
    public Task<byte[]> ConvertImageToPngAsync(byte[] imageData)
    {
        // The conversion runs synchronously before the task is created, so a decoding exception is
        // thrown from this call rather than stored in the returned task.
        return Task.FromResult(ImageMagickToPngConverter.ConvertImageToPng(imageData));
    }
}
#endregion

#region DocumentConverter Service
[Export(typeof(IDocumentConverter), DependencyScope.Traveler)]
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
#endregion

#region MarkItDownConvert Service
[Export(typeof(IMarkdownConverter), DependencyScope.Traveler)]
public class MarkdownConverterService : IMarkdownConverter
{
    public Task<string> ConvertFileToMarkdownAsync(byte[] documentBytes, string inputExtension)
    {
        // Uses the temporary-file conversion, not the standard-input one.
        return MarkItDownStreamConverter.ConvertFileToMarkdownAsync(documentBytes, inputExtension);
    }
}
#endregion

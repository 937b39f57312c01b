/*
 * Turns Word, Excel or PowerPoint bytes into markdown text; the Word and PowerPoint methods also
 * receive a list of images.
 */
namespace Attain.Module.AI.Contract.Services;

public interface IDocumentConverter
{
    Task<string> ExtractWordMarkdownWithImagesAsync(byte[] docBytes, List<byte[]> images);
    Task<string> ExtractExcelMarkdownAsync(byte[] xlsBytes);
    Task<string> ExtractPowerPointMarkdownWithImagesAsync(byte[] pptBytes, List<byte[]> images);
}

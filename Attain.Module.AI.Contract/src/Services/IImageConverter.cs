/*
 * Converts image bytes to PNG bytes asynchronously.
 */
namespace Attain.Module.AI.Contract.Services;

public interface IImageConverter
{
    Task<byte[]> ConvertImageToPngAsync(byte[] imageData);
}

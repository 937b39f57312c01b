/*
 * Exposes ImageMagick PNG conversion as the transient IImageConverter service.
 */
using Attain.Module.AI.Contract.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Converters
{
    [Export(typeof(IImageConverter), DependencyScope.Transient)]
    public class ImageConverterService : IImageConverter
    {
        public Task<byte[]> ConvertImageToPngAsync(byte[] imageData)
        {
            // The conversion runs on the calling thread before Task.FromResult, so an ImageMagick
            // failure throws from this call rather than coming back as a faulted task.
            return Task.FromResult(ImageMagickToPngConverter.ConvertImageToPng(imageData));                
        }
    }
}

/*
 * Runs text extraction on one image by reading three settings, checking the content type against a
 * fixed list and the byte length against a size limit, converting non-PNG input to PNG, and
 * sending the image with a prompt to a vision-capable AI model. Once the type and size checks
 * begin, failures are written into the returned OcrResult instead of being thrown. A null image
 * array still throws immediately. A single timeout token spans both the conversion and the model
 * call. Progress messages go to the log and, when one is supplied, to the caller's progress
 * handler.
 */
using System;
using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Sources.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Module.AI.Contract.Services;
using Attain.Module.Sources.Configuration;

namespace Attain.Module.Sources.Core.Utility
{
    [ServiceExport(typeof(IOcrUtilityService), typeof(ISourcesCoreUtilityService))]
    [ServiceFilter]
    public class OcrUtilityService : SourcesCoreUtilityService, IOcrUtilityService
    {
        /// <summary>
        /// Matching ignores case, so "IMAGE/PNG" is accepted the same as "image/png".
        /// </summary>
        private static readonly HashSet<string> _supportedImageTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            "image/png", "image/jpeg", "image/tiff", "image/bmp", "image/gif", "image/webp"
        };

        private readonly IWorkerAIService _workerAI;
        private readonly IImageConverter _imageConverter;

        public OcrUtilityService(
            SourcesCoreDependencies coreDependencies,
            IWorkerAIService workerAI,
            IImageConverter imageConverter) : base(coreDependencies)
        {
            _workerAI = workerAI ?? throw new ArgumentNullException(nameof(workerAI));
            _imageConverter = imageConverter ?? throw new ArgumentNullException(nameof(imageConverter));
        }

        #region api methods

        [LogBefore("perform OCR for artifact id: #'{artifactId}'")]
        public async Task<OcrResult> PerformOcrAsync(
            int artifactId,
            byte[] imageData,
            string contentType,
            IProgressHandler progressHandler)
        {
            ArgumentNullException.ThrowIfNull(imageData);
            // The stopwatch starts before the settings are read, so ProcessingDurationMs includes
            // the configuration lookups as well as the OCR itself.
            var stopwatch = Stopwatch.StartNew();
            var result = new OcrResult { ArtifactId = artifactId };

            // Read configuration
            var timeoutSeconds = GetOcrTimeoutSeconds();
            var maxImageSizeMb = GetMaxImageSizeMb();
            var language = GetOcrLanguage();

            // The progress handler is optional; with null, messages are only logged.
            async Task ReportInfoAsync(string msg)
            {
                Log.Info(msg);
                if (progressHandler != null)
                    await progressHandler.ReportProgressAsync("info", msg, null);
            }

            // The data argument is either an exception, which is logged with its details, or the
            // partly filled result, which is forwarded to the handler as the warning payload.
            async Task ReportWarningAsync(object data, string msg)
            {
                if (data is Exception exception)
                    Log.Warning(exception, msg);
                else
                    Log.Warning(msg);
                if (progressHandler != null)
                    await progressHandler.ReportProgressAsync("warn", msg, data);
            }

            // The token is created before the try block, so the finally block can dispose it on
            // every exit path, including the early returns.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
            try
            {
                // Check content type is a supported image
                if (!_supportedImageTypes.Contains(contentType))
                {
                    result.Success = false;
                    result.FailureReason = $"Unsupported image content type for OCR: {contentType}";
                    await ReportWarningAsync(result, result.FailureReason);
                    return result;
                }

                // Check size limit
                var maxBytes = (long)maxImageSizeMb * 1024 * 1024;
                // sizeMb is used only for the message. With the default 100 MB, maxBytes is
                // 104,857,600, so a 104,857,601-byte image is rejected while the message reads
                // "100.00 MB > 100 MB". The long cast keeps large configured limits from
                // overflowing int.
                var sizeMb = (double)imageData.Length / (1024 * 1024);
                if (imageData.Length > maxBytes)
                {
                    result.Success = false;
                    result.FailureReason = $"Image exceeds maximum allowed size ({sizeMb:F2} MB > {maxImageSizeMb} MB)";
                    await ReportWarningAsync(
                        result,
                        $"Image size {sizeMb:F2} MB exceeds limit {maxImageSizeMb} MB for artifact {artifactId}");
                    return result;
                }

                // Convert image to PNG format for OCR
                var imageForOcr = imageData;
                // PNG input skips conversion and goes straight to the model.
                if (!contentType.Equals("image/png", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        imageForOcr = await ConvertToPngAsync(imageData, cts.Token);
                    }
                    catch (Exception ex)
                    {
                        // Any conversion failure is downgraded to a warning, including a
                        // cancellation. If the timeout has already expired, the vision call's own
                        // cancellation check then raises it, and it is handled as a timeout.
                        await ReportWarningAsync(
                            ex,
                            "Failed to convert image to PNG, attempting OCR with original format");
                        // Fall back to original image if conversion fails
                        imageForOcr = imageData;
                    }
                }

                // Perform OCR using the vision model
                var extractedText = await PerformVisionApiOcrAsync(
                    imageForOcr,
                    language,
                    cts.Token);

                // A null reply from the model is stored as empty text with CharacterCount 0 and
                // still counts as a success.
                result.ExtractedText = extractedText ?? string.Empty;
                result.ExtractionMethod = "VisionAPI-OCR";
                result.CharacterCount = result.ExtractedText.Length;
                result.Success = true;

                await ReportInfoAsync(
                    $"Successfully performed OCR on artifact {artifactId}: {result.CharacterCount} characters extracted");
            }
            catch (OperationCanceledException)
            {
                // This catches the expired timeout token, and anything else that throws
                // OperationCanceledException or a subtype such as TaskCanceledException.
                result.Success = false;
                result.FailureReason = $"OCR timed out after {timeoutSeconds} seconds";
                await ReportWarningAsync(
                    result,
                    $"OCR processing timed out for artifact {artifactId} after {timeoutSeconds} seconds");
            }
            catch (Exception ex)
            {
                result.Success = false;
                // The caller sees only the exception message. The full exception is logged through
                // ReportWarningAsync.
                result.FailureReason = ex.Message;
                await ReportWarningAsync(
                    ex,
                    $"Failed to perform OCR on artifact {artifactId}");
            }
            finally
            {
                stopwatch.Stop();
                result.ProcessingDurationMs = stopwatch.ElapsedMilliseconds;
                cts.Dispose();
            }

            return result;
        }

        [LogBefore("get supported image types")]
        public ICollection<string> GetSupportedImageTypes()
        {
            // The method returns a new list, so callers cannot modify the shared static set.
            return _supportedImageTypes.ToList();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Performs OCR using a vision-capable AI model for image text extraction.
        /// </summary>
        private async Task<string> PerformVisionApiOcrAsync(
            byte[] imageData,
            string language,
            CancellationToken cancellationToken)
        {
            // The check runs before the prompt resource is read, so an already expired timeout
            // skips that work.
            cancellationToken.ThrowIfCancellationRequested();

            // Every "{language}" placeholder in the template is replaced with the configured
            // language code, for example "en".
            var prompt = ReadPromptTemplate("OcrExtractionPrompt")
                .Replace("{language}", language);

            // Use the WorkerAIService's image description which supports vision models
            var extractedText = await _workerAI.GenerateImageDescriptionAsync(
                imageData,
                prompt,
                maxTokens: 4000,
                cancellationToken: cancellationToken);

            return extractedText;
        }

        /// <summary>
        /// The name is placed into the "Resources.{0}.md" pattern, so "OcrExtractionPrompt" reads
        /// "Resources.OcrExtractionPrompt.md" from this assembly. CRLF is normalized so the prompt
        /// text is the same whatever line endings the file was saved with.
        /// </summary>
        private static string ReadPromptTemplate(string resourceName)
        {
            // Read prompt from embedded .md resource, normalizing CRLF to LF.
            return Attain.Core.Contract.Misc.EmbResourceReader.FromAssemblyOf<OcrUtilityService>("Resources.{0}.md", resourceName)
                .Replace("\r\n", "\n");
        }

        /// <summary>
        /// Converts image data to PNG format using the shared IImageConverter service.
        /// </summary>
        private async Task<byte[]> ConvertToPngAsync(byte[] imageData, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The converter receives no token, so the timeout is checked only before conversion
            // starts and cannot interrupt a conversion already in progress.
            return await _imageConverter.ConvertImageToPngAsync(imageData);
        }

        /// <summary>
        /// Gets the OCR timeout in seconds from configuration.
        /// </summary>
        private int GetOcrTimeoutSeconds()
        {
            // The default of 300 seconds applies when the setting is absent.
            return SettingsHelper.GetSetting<int>(
                Db,
                "sources*ocr-timeout-secs",
                300,
                Log);
        }

        /// <summary>
        /// Gets the maximum image size in megabytes from configuration.
        /// </summary>
        private int GetMaxImageSizeMb()
        {
            // The default of 100 MB applies when the setting is absent. The same key also governs
            // the extraction size limit elsewhere in the module.
            return SettingsHelper.GetSetting<int>(
                Db,
                "sources*max-extraction-size-mb",
                100,
                Log);
        }

        /// <summary>
        /// Gets the OCR language from configuration.
        /// </summary>
        private string GetOcrLanguage()
        {
            // The value is used only to fill the prompt placeholder; it is not checked against a
            // list of language codes.
            return SettingsHelper.GetSetting<string>(
                Db,
                "sources*ocr-language",
                "en",
                Log);
        }

        #endregion
    }
}

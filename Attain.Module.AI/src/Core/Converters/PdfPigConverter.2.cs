/*
 * Turns a PDF attachment into chat content: one text part, followed by one PNG image part for each
 * embedded image that could be converted. ExtractPages reads every page's text and images with
 * PdfPig. Each image is converted to PNG, first by PdfPig and then by ImageMagick.
 * ConvertPdfToAnnotatedText then writes page and picture markers into the text and collects the
 * image parts. OnConvertAsync puts the caller's content before that text and places the text part
 * first.
 */
using OpenAI.Chat;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Drawing;
using System.Numerics;
using System.Reflection;
using System.Text;
using Attain.Contract.Logging;
using Attain.Module.AI.Storage;
using Microsoft.Extensions.DependencyInjection;
using DocumentAttachment = Attain.Module.AI.Storage.GAIChatAttachment;
using DrawingPoint = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Attain.Module.AI.Core.Converters
{
    /// <summary>
    /// Exported both under the converter interface and as its own type, as a singleton; each call
    /// builds its own parts list.
    /// </summary>
    [Export(typeof(IChatMessageContentPartConverter), DependencyScope.Singleton)] 
    [Export(DependencyScope.Singleton)]
    public class PdfPigConverter(ILog log) : ChatMessageContentPartConverterBase(log)
    {
        public override string[] SupportedFileTypes => new string[] { "pdf" };
        public override string[] SupportedContentTypes => new string[] { "application/pdf" };
        public override async Task<IEnumerable<ChatMessageContentPart>> OnConvertAsync(DocumentAttachment attachment, string content)
        {
            // Validate input file
            if (attachment == null)
                throw new ArgumentNullException(nameof(attachment), "attachment cannot be null");

            // Prepare container for potential image parts
            var parts = new List<ChatMessageContentPart>();

            var builder = new StringBuilder();
            builder.Append(content);
            // The parsing runs inside Task.Run, and it fills parts as it goes. The await finishes
            // before the Insert below, so the list is only ever touched by one thread at a time.
            var markdown = await Task.Run(() => this.ConvertPdfToAnnotatedText(attachment.Data, parts));
            builder.Append(markdown);

            // Putting the text first means the marker PictureN refers to parts[N]. For example,
            // Picture1 is parts[1].
            parts.Insert(0, ChatMessageContentPart.CreateTextPart(builder.ToString()));
            return parts;
        }

        public string ConvertPdfToAnnotatedText(byte[] pdfData, List<ChatMessageContentPart> parts)
        {
            var markdown = new StringBuilder();
            // The picture counter runs across all pages. If page 1 has two usable images, the
            // first image on page 2 is marked Picture3.
            int index = 1;

            foreach (var pageContent in ExtractPages(pdfData))
            {
                // The page marker is written even when the page has no text or images.
                markdown.AppendLine($"[Page {pageContent.PageNumber}]");

                if (!string.IsNullOrWhiteSpace(pageContent.Text))
                {
                    markdown.AppendLine(pageContent.Text.Trim());
                }

                foreach (var image in pageContent.Images)
                {
                    // An image that could not be converted gets no marker and does not advance the
                    // counter, so the marker numbers stay in step with the image parts.
                    if (image.PngBytes is null)
                    {
                        continue;
                    }

                    markdown.AppendLine($"[[Picture{index}.png]]");
                    var imagePart = ChatMessageContentPart.CreateImagePart(
                        new BinaryData(image.PngBytes),
                        "image/png",
                        ChatImageDetailLevel.Auto);

                    parts.Add(imagePart);
                    index++;
                }

                markdown.AppendLine();
            }

            return markdown.ToString();
        }

        public IReadOnlyList<PdfPageContent> ExtractPages(byte[] pdfData)
        {
            ArgumentNullException.ThrowIfNull(pdfData, nameof(pdfData));

            var pages = new List<PdfPageContent>();

            // The using disposes the document when the method returns, after all pages have been
            // collected.
            using var document = UglyToad.PdfPig.PdfDocument.Open(pdfData);
            foreach (var page in document.GetPages())
            {
                var images = new List<PdfPageImage>();

                foreach (var pdfImage in page.GetImages())
                {
                    // The same bytes are stored on the record and used for the ImageMagick
                    // fallback.
                    var rawBytes = pdfImage.RawBytes.ToArray();
                    images.Add(new PdfPageImage
                    {
                        RawBytes = rawBytes,
                        PngBytes = TryConvertImageToPng(pdfImage, rawBytes, page.Number),
                        Width = pdfImage.WidthInSamples,
                        Height = pdfImage.HeightInSamples
                    });
                }

                pages.Add(new PdfPageContent
                {
                    PageNumber = page.Number,
                    Text = page.Text ?? string.Empty,
                    Images = images
                });
            }

            return pages;
        }

        byte[]? TryConvertImageToPng(UglyToad.PdfPig.Content.IPdfImage image, byte[] rawBytes, int pageNumber)
        {
            try
            {
                // An empty or null PNG counts as failure, and the code falls through to
                // ImageMagick.
                if (image.TryGetPng(out var pngBytes) && pngBytes is not null && pngBytes.Length > 0)
                {
                    return pngBytes;
                }
            }
            catch (Exception ex)
            {
                // This logs the problem and moves on, so a PdfPig failure never stops the
                // ImageMagick attempt.
                Log.Warning(ex, $"PdfPig PNG export failed for image on page {pageNumber}: {ex.Message}");
            }

            try
            {
                return ImageMagickToPngConverter.ConvertImageToPng(rawBytes);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"ImageMagick PNG conversion failed for image on page {pageNumber}: {ex.Message}");
                // The image is dropped rather than failing the whole document.
                return null;
            }
        }
    }

    public sealed class PdfPageContent
    {
        public int PageNumber { get; init; }
        public string Text { get; init; } = string.Empty;
        public IReadOnlyList<PdfPageImage> Images { get; init; } = Array.Empty<PdfPageImage>();
    }

    public sealed class PdfPageImage
    {
        /// <summary>
        /// RawBytes defaults to an empty array, and a missing PNG is shown as null rather than
        /// empty.
        /// </summary>
        public byte[] RawBytes { get; init; } = Array.Empty<byte>();
        public byte[]? PngBytes { get; init; }
        /// <summary>
        /// Width and Height are PdfPig's sample counts.
        /// </summary>
        public int Width { get; init; }
        public int Height { get; init; }
    }

    public class ImageMagickToPngConverter
    {
        public static byte[] ConvertImageToPng(byte[] imageData)
        {
            using ImageMagick.MagickImage image = new ImageMagick.MagickImage(imageData);
            // ImageMagick decodes the input in whatever format it recognizes, and this line
            // re-encodes it as PNG. Unreadable data throws from the constructor.
            image.Format = ImageMagick.MagickFormat.Png;
            return image.ToByteArray();
        }
    }
}

/*
 * Turns a PDF attachment into one text part followed by image parts. ExtractPages parses the
 * document with PdfPig into per-page records of text and images. It converts each image to PNG,
 * first through PdfPig and then through ImageMagick. ConvertPdfToAnnotatedText walks those
 * records, writing page headers, text and a numbered marker per usable image, and appends each
 * image part to the caller's list. OnConvertAsync runs that work on a worker thread. It then puts
 * the combined text part at the front of the list, ahead of the images its markers refer to.
 */
using Attain.Module.AI.Storage;
using Microsoft.Extensions.DependencyInjection;
using OpenAI.Chat;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace Attain.Module.AI.Core.Converters;

/// <summary>
/// Converts PDF files to AI-friendly chat content.
///
/// Approach:
/// - Extract text using PdfPig.
/// - Extract embedded images using PdfPig.
/// - Re-encode extracted images to PNG, falling back to ImageMagick when PdfPig cannot.
/// </summary>
[Export]
[Export(typeof(IChatMessageContentPartConverter))]
public class PdfPigConverter : ChatMessageContentPartConverterBase
{
    public PdfPigConverter(Attain.Contract.Logging.ILog log) : base(log) { }
    public override string[] SupportedFileTypes => new[] { "pdf" };
    public override string[] SupportedContentTypes => new[] { "application/pdf" };
    public override async Task<IEnumerable<ChatMessageContentPart>> OnConvertAsync(GAIChatAttachment attachment, string content)
    {
        if (attachment == null)
            throw new ArgumentNullException(nameof(attachment), "attachment cannot be null");

        var parts = new List<ChatMessageContentPart>();
        var sb = new System.Text.StringBuilder();
        sb.Append(content);
        // The parts list is filled with image parts during this call; the text part is added only
        // afterwards.
        var text = await Task.Run(() => ConvertPdfToAnnotatedText(attachment.Data, parts));
        sb.Append(text);
        // Inserting at index 0 keeps the order: text first, then images in marker order.
        parts.Insert(0, ChatMessageContentPart.CreateTextPart(sb.ToString()));
        return parts;
    }
    /// <summary>
    /// Converts a PDF to an AI-friendly parts: text plus annotated image markers and image parts.
    ///
    /// Output example:
    /// [Page 1]
    /// ...text...
    /// [[Picture1.png]]
    ///
    /// Image part 1:
    /// Data: PNG bytes
    /// ContentType: image/png
    /// </summary>
    public string ConvertPdfToAnnotatedText(byte[] pdfData, List<ChatMessageContentPart> parts)
    {
        var sb = new System.Text.StringBuilder();
        // Counts across all pages and advances only for images that have PNG bytes, so marker N
        // always matches the Nth image part. Example: page 1 has two images, the second failing
        // conversion, and page 2 has one; the markers are Picture1 on page 1 and Picture2 on page
        // 2.
        int globalImageIndex = 1;
        foreach (var page in ExtractPages(pdfData))
        {
            sb.AppendLine($"[Page {page.PageNumber}]");

            // Pages with empty or whitespace-only text get just their header and any image
            // markers.
            if (!string.IsNullOrWhiteSpace(page.Text))
            {
                sb.AppendLine(page.Text.Trim());
            }

            foreach (var image in page.Images)
            {
                if (image.PngBytes != null) //Only include successfully converted PNG images
                {
                    sb.AppendLine($"[[Picture{globalImageIndex}.png]]");
                    var imageData = new BinaryData(image.PngBytes);
                    var imagePart = ChatMessageContentPart.CreateImagePart(imageData, "image/png", ChatImageDetailLevel.Auto);
                    parts.Add(imagePart);
                    globalImageIndex++;
                }
            }
            // A blank line separates one page's block from the next.
            sb.AppendLine();
        }
        return sb.ToString();
    }

    /// <summary>
    /// Extracts PDF text and embedded images.
    ///
    /// Image strategy:
    /// - First try PdfPig's built-in <c>TryGetPng</c>.
    /// - If that fails, fall back to ImageMagick by converting the image raw bytes into PNG.
    /// </summary>
    public IReadOnlyList<PdfPageContent> ExtractPages(byte[] pdfData)
    {
        ArgumentNullException.ThrowIfNull(pdfData);

        var pages = new List<PdfPageContent>();

        // The document is disposed when this method returns, so everything needed later is copied
        // into the page records first.
        using var document = PdfDocument.Open(pdfData);

        foreach (var page in document.GetPages())
        {
            var images = new List<PdfPageImage>();

            foreach (var image in page.GetImages())
            {
                // Copies the raw bytes into an array held by the record, used both for the
                // ImageMagick fallback and as RawBytes.
                var rawBytes = image.RawBytes.ToArray();

                // Null when both conversions fail; the image is still recorded, and
                // ConvertPdfToAnnotatedText later skips it.
                byte[]? pngBytes = TryConvertImageToPng(image, rawBytes, page.Number);
                images.Add(new PdfPageImage
                {
                    RawBytes = rawBytes,
                    PngBytes = pngBytes,
                    Width = image.WidthInSamples,
                    Height = image.HeightInSamples,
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

    /// <summary>
    /// Attempts to convert a PdfPig image object into PNG bytes.
    ///
    /// 1. PdfPig.TryGetPng
    /// 2. ImageMagick raw-bytes conversion
    /// </summary>
    private byte[]? TryConvertImageToPng(IPdfImage image, byte[] rawBytes, int pageNumber)
    {
        // First: try PdfPig's own PNG export path.
        try
        {
            // A false result, a null array or an empty array all count as failure and fall through
            // to ImageMagick.
            if (image.TryGetPng(out var pngBytes) &&
                pngBytes != null &&
                pngBytes.Length > 0)
            {
                return pngBytes;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed, so one bad image neither stops the page nor
            // skips the fallback.
            Log.Warning(ex,
                $"PdfPig PNG export failed for image on page {pageNumber}: {ex.Message}");
        }

        // Fallback: let ImageMagick decode the raw image bytes.
        try
        {
            return ImageMagickToPngConverter.ConvertImageToPng(rawBytes);
        }
        catch (Exception ex)
        {
            Log.Warning(ex,
                $"ImageMagick PNG conversion failed for image on page {pageNumber}: {ex.Message}");
        }

        // Reached only when ImageMagick threw.
        return null;
    }
}

/// <summary>
/// Per-page result of ExtractPages; Text and Images default to empty values, never null, when not
/// set.
/// </summary>
public sealed class PdfPageContent
{
    public int PageNumber { get; init; }
    public string Text { get; init; } = string.Empty;
    public IReadOnlyList<PdfPageImage> Images { get; init; } = Array.Empty<PdfPageImage>();
}

public sealed class PdfPageImage
{
    /// <summary>
    /// Original extracted image bytes from the PDF.
    /// </summary>
    public byte[] RawBytes { get; init; } = Array.Empty<byte>();
    /// <summary>
    /// PNG bytes after successful conversion.
    /// This is what is sent as image parts.
    /// </summary>
    public byte[]? PngBytes { get; init; }
    /// <summary>
    /// Sizes come from the image's width and height in samples, not its displayed size on the page.
    /// </summary>
    public int Width { get; init; }
    public int Height { get; init; }
}

/*
 * Turns a chat attachment holding an Office document into parts a chat model can read.
 * OnConvertAsync picks an extractor from the file extension. The Word and PowerPoint extractors
 * fill a shared image list and write numbered placeholders into their Markdown. The Excel
 * extractor writes one pipe-delimited table per worksheet, and ProcessMarkdownTable then drops
 * repeated empty rows. The result is one text part with the caller's content plus the Markdown,
 * one text part summarising the images, and one image part per image, all in the same order, so
 * Image1 in the text matches the first image part.
 */
using Attain.Contract.Logging;
using Attain.Module.AI.Storage;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;

using Microsoft.Extensions.DependencyInjection;

using OpenAI.Chat;

using System.Text;

using Drawing = DocumentFormat.OpenXml.Drawing;

namespace Attain.Module.AI.Core.Converters;
/// <summary>
/// Converts Office documents (Word, PowerPoint, Excel) in a chat message into plain text for model context.
/// </summary>
/// <remarks>
/// Registered as an exported <see cref="IChatMessageContentPartConverter"/>.
/// </remarks>
[Export(typeof(IChatMessageContentPartConverter), DependencyScope.Scoped)]
public class DocumentFormatOpenXmlConverter(ILog log) : ChatMessageContentPartConverterBase(log)
{
    /// <inheritdoc />
    public override string[] SupportedFileTypes =>
        [
            "doc", "docx", "ppt", "pptx", "xls", "xlsx"
        ];

    /// <inheritdoc />
    public override string[] SupportedContentTypes =>
        [
            "application/msword",
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            "application/vnd.ms-powerpoint",
            "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            "application/vnd.ms-excel",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
        ];

    /// <inheritdoc />
    public override async Task<IEnumerable<ChatMessageContentPart>> OnConvertAsync(GAIChatAttachment attachment, string content)
    {
        if (attachment is null)
        {
            throw new ArgumentNullException(nameof(attachment));
        }

        // Only the Word and PowerPoint extractors fill this list; for Excel and unsupported types
        // it stays empty, and the summary part then reads "0 file(s)".
        List<byte[]> images = [];
        var sb = new StringBuilder();
        sb.Append(content);
        var md = string.Empty;

        // The choice rests on the file extension alone, lowercased so ".DOCX" matches; a missing
        // name or extension, or a legacy binary .doc, .ppt or .xls that the Open XML reader cannot
        // open, falls to the default branch.
        switch (Path.GetExtension(attachment.FileName)?.ToLowerInvariant())
        {
            case ".docx":
                md = await ExtractWordMarkdownWithImages(attachment.Data, images).ConfigureAwait(false);
                break;
            case ".pptx":
                md = await ExtractPowerPointMarkdownWithImages(attachment.Data, images).ConfigureAwait(false);
                break;
            case ".xlsx":
                md = await ExtractExcelMarkdown(attachment.Data).ConfigureAwait(false);
                break;
            default:
                // The placeholder is appended after the caller's content instead of raising an
                // error, so the message is still produced.
                md = "[Unsupported document type]";
                break;
        }

        sb.Append(md);
        List<ChatMessageContentPart> parts =
        [
            ChatMessageContentPart.CreateTextPart(sb.ToString ()),
            ChatMessageContentPart.CreateTextPart(
                $"\n[Document embedded {images.Count} file(s): "
                + string.Join(", ", images.Select((img, n) => $"Image{n + 1} - size: {img.Length}"))
                + "]")
        ];
        // Each image is sent as a separate part with a media type read from its leading bytes
        // (image/png when unrecognised) and automatic detail, in extraction order.
        foreach (var image in images)
        {
            var binaryImg = new BinaryData(image);
            parts.Add(ChatMessageContentPart.CreateImagePart(binaryImg, GetImageMediaType(image), ChatImageDetailLevel.Auto));
        }

        return parts;
    }

    private static string GetImageMediaType(byte[] image)
    {
        if (image.Length >= 3 && image[0] == 0xFF && image[1] == 0xD8 && image[2] == 0xFF)
        {
            return "image/jpeg";
        }

        if (image.Length >= 4 && image[0] == 0x47 && image[1] == 0x49 && image[2] == 0x46 && image[3] == 0x38)
        {
            return "image/gif";
        }

        return "image/png";
    }
    /// <summary>Extracts Markdown text and embedded raster images from Word document bytes.</summary>
    /// <param name="docBytes">Raw <c>.docx</c> bytes.</param>
    /// <param name="images">Filled with embedded image byte arrays in document order.</param>
    /// <returns>Markdown string for all paragraphs and image placeholders.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="docBytes"/> or <paramref name="images"/> is null.</exception>
    public static async Task<string> ExtractWordMarkdownWithImages(byte[] docBytes, List<byte[]> images)
    {
        if (docBytes is null)
        {
            throw new ArgumentNullException(nameof(docBytes));
        }

        if (images is null)
        {
            throw new ArgumentNullException(nameof(images));
        }

        // The list is cleared first so that image positions line up with the placeholder numbers
        // written below, which start at 1.
        images.Clear();
        var builder = new StringBuilder();
        var imageIndex = 1;

        using var ms = new MemoryStream(docBytes);
        using var doc = WordprocessingDocument.Open(ms, false);
        var body = doc.MainDocumentPart?.Document.Body;

        // Descendants walks the body depth-first in document order and visits each element before
        // its children, so a paragraph's line break is written before its own text.
        foreach (var elem in body.Descendants())
        {
            switch (elem)
            {
                case DocumentFormat.OpenXml.Wordprocessing.Text text:
                    builder.Append(text.Text);
                    break;

                case DocumentFormat.OpenXml.Wordprocessing.Drawing drawing:
                    // Only the first picture reference inside a drawing is used; its relationship
                    // id is resolved against the main document part to reach the image bytes.
                    var blip = drawing.Descendants<Drawing.Blip>().FirstOrDefault();
                    if (blip != null)
                    {
                        var relId = blip.Embed?.Value;
                        if (relId != null)
                        {
                            var imgPart = (ImagePart)doc.MainDocumentPart.GetPartById(relId);
                            using var stream = imgPart.GetStream();
                            using var msImg = new MemoryStream();
                            await stream.CopyToAsync(msImg).ConfigureAwait(false);
                            images.Add(msImg.ToArray());
                            // The placeholder number is the image's list position plus one, which
                            // is the name the summary part gives it.
                            builder.AppendLine($"\n![Image{imageIndex}]");
                            imageIndex++;
                        }
                    }

                    break;

                case DocumentFormat.OpenXml.Wordprocessing.Paragraph:
                    builder.AppendLine();
                    break;
            }
        }

        return builder.ToString();
    }

    /// <summary>Extracts slide text as Markdown headings and embedded images from PowerPoint bytes.</summary>
    /// <param name="pptBytes">Raw <c>.pptx</c> bytes.</param>
    /// <param name="images">Filled with image byte arrays in slide order.</param>
    /// <exception cref="ArgumentNullException"><paramref name="pptBytes"/> or <paramref name="images"/> is null.</exception>
    /// <returns>string</returns>
    public static async Task<string> ExtractPowerPointMarkdownWithImages(byte[] pptBytes, List<byte[]> images)
    {
        if (pptBytes is null)
        {
            throw new ArgumentNullException(nameof(pptBytes));
        }

        if (images is null)
        {
            throw new ArgumentNullException(nameof(images));
        }

        images.Clear();
        var builder = new StringBuilder();
        var slideIndex = 1;
        var imageIndex = 1;

        using var ms = new MemoryStream(pptBytes);
        using var ppt = PresentationDocument.Open(ms, false);
        var presPart = ppt.PresentationPart;

        // Iterate all slides
        foreach (var slideId in presPart.Presentation.SlideIdList.Elements<SlideId>())
        {
            var slidePart = (SlidePart)presPart.GetPartById(slideId.RelationshipId!);
            builder.AppendLine($"# Slide {slideIndex}");

            // Extract text
            foreach (var text in slidePart.Slide.Descendants<Drawing.Text>())
            {
                builder.AppendLine(text.Text);
            }

            // Extract images
            foreach (var blip in slidePart.Slide.Descendants<Drawing.Blip>())
            {
                if (blip.Embed != null)
                {
                    var imgPart = (ImagePart)slidePart.GetPartById(blip.Embed.Value);
                    using var stream = imgPart.GetStream();
                    using var msImg = new MemoryStream();
                    await stream.CopyToAsync(msImg).ConfigureAwait(false);
                    images.Add(msImg.ToArray());
                    builder.AppendLine($"\n![Image{imageIndex}]");
                    imageIndex++;
                }
            }

            slideIndex++;
            builder.AppendLine();
        }

        return builder.ToString();
    }

    /// <summary>Extracts worksheet cell values as a Markdown table from Excel workbook bytes.</summary>
    /// <param name="xlsBytes">Raw <c>.xlsx</c> bytes.</param>
    /// <exception cref="ArgumentNullException"><paramref name="xlsBytes"/> is null.</exception>
    /// <returns>string</returns>
    public static async Task<string> ExtractExcelMarkdown(byte[] xlsBytes)
    {
        if (xlsBytes is null)
        {
            throw new ArgumentNullException(nameof(xlsBytes));
        }

        var builder = new StringBuilder();

        using var ms = new MemoryStream(xlsBytes);
        using var spreadSheet = SpreadsheetDocument.Open(ms, false);
        var wbPart = spreadSheet.WorkbookPart;

        // Each worksheet part gets the same "## Sheet" heading, then one table line per row, and a
        // blank line separates sheets.
        foreach (var wsPart in wbPart.WorksheetParts)
        {
            var worksheet = wsPart.Worksheet;
            builder.AppendLine("## Sheet");

            foreach (var row in worksheet.Descendants<Row>())
            {
                var cells = new List<string>();
                // Only the cells stored in the row are listed, and GetCellValue turns each one
                // into text.
                foreach (var cell in row.Elements<Cell>())
                {
                    cells.Add(GetCellValue(cell, wbPart));
                }

                // A row with two empty cells becomes "|  |  |", which ProcessMarkdownTable treats
                // as empty.
                builder.AppendLine("| " + string.Join(" | ", cells) + " |");
            }

            builder.AppendLine();
        }

        // Nothing here is awaited; the line keeps the method asynchronous like the other
        // extractors.
        await Task.CompletedTask;

        return ProcessMarkdownTable(builder.ToString());
    }
    /// <summary>
    /// A cell with no stored value yields its inline string text, or an empty string. A shared-string cell holds an index into
    /// the workbook's string table, so a value of "3" returns the fourth item's text. Other cells
    /// return their stored text as it is, so numbers and dates keep their stored form, not the
    /// displayed format.
    /// </summary>
    private static string GetCellValue(Cell cell, WorkbookPart? wbPart)
    {
        if (cell.CellValue == null)
        {
            return cell.DataType != null && cell.DataType == CellValues.InlineString
                ? cell.InlineString?.InnerText ?? string.Empty
                : string.Empty;
        }

        var value = cell.CellValue.InnerText;

        if (cell.DataType != null && cell.DataType == CellValues.SharedString)
        {
            var stringTable = wbPart!.SharedStringTablePart?.SharedStringTable;
            if (stringTable != null)
            {
                var item = stringTable.ElementAt(int.Parse(value));
                return item.InnerText;
            }
        }

        return value;
    }
    /// <summary>Collapses consecutive empty rows of a Markdown table into one.</summary>
    /// <param name="input">Markdown table text.</param>
    /// <returns>string.</returns>

    public static string ProcessMarkdownTable(string input)
    {
        // Tabs become spaces first, so the tab used below to mark separators cannot come from cell
        // text; the returned lines also carry spaces where cells had tabs.
        var lines = input.Replace("\t", " ").Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        var previousWasNull = false;

        foreach (var line in lines)
        {
            var trimmed = line.Trim();

            // The outer pipes are stripped and the inner separators become tabs only to test for
            // emptiness: "|  |  |" trims to " |  |", then to " | ", then to a single tab, which
            // counts as blank.
            if (trimmed.StartsWith("| "))
            {
                trimmed = trimmed[2..];
            }

            if (trimmed.EndsWith(" |"))
            {
                trimmed = trimmed[..^2];
            }

            var aligned = trimmed.Replace(" | ", "\t");

            var currentIsNull = string.IsNullOrWhiteSpace(aligned);
            // A blank-looking line right after another is skipped, so a run of empty rows keeps
            // only its first; blank lines between sheets count too, so an empty last row also
            // removes the blank separator after it.
            if (currentIsNull && previousWasNull)
            {
                continue;
            }

            // The original line is kept, not the tab-joined test string, so surviving rows stay in
            // pipe-table form.
            result.Add(line);
            previousWasNull = currentIsNull;
        }

        return string.Join("\n", result);
    }
}

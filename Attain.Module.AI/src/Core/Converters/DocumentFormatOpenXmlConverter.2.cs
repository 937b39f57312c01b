/*
 * Turns Word, PowerPoint and Excel attachments into chat message parts. OnConvertAsync picks an
 * extractor by file extension. The Word and PowerPoint extractors write text with numbered image
 * placeholders and fill a shared list with the embedded image bytes in the same order. The Excel
 * extractor writes pipe-delimited rows, which ProcessMarkdownTable tidies. The caller's content
 * and the extracted text form one text part, followed by an image summary part and one image part
 * per image, each typed by GetImageMediaType. Any exception thrown here reaches ConvertAsync in
 * the base class, which logs it and returns null.
 */
using Attain.Module.AI.Storage;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.DependencyInjection;
using OpenAI.Chat;
using System.Text;
using Attain.Contract.Logging;
using DocumentAttachment = Attain.Module.AI.Storage.GAIChatAttachment;
using Body = DocumentFormat.OpenXml.Wordprocessing.Body;
using Drawing = DocumentFormat.OpenXml.Wordprocessing.Drawing;
using Hyperlink = DocumentFormat.OpenXml.Wordprocessing.Hyperlink;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using ParagraphProperties = DocumentFormat.OpenXml.Drawing.ParagraphProperties;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;


namespace Attain.Module.AI.Core.Converters
{
    /// <summary>
    /// Registered as a singleton. Instances hold no state besides the log; the extractors work only
    /// on locals and their arguments.
    /// </summary>
    [Export(typeof(IChatMessageContentPartConverter), DependencyScope.Singleton)]
    public class DocumentFormatOpenXmlConverter(ILog log) : ChatMessageContentPartConverterBase(log)
    {
        public override string[] SupportedFileTypes => ["doc", "docx", "ppt", "pptx", "xls", "xlsx"];
        public override string[] SupportedContentTypes => [
                "application/msword",
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                "application/vnd.ms-powerpoint",
                "application/vnd.openxmlformats-officedocument.presentationml.presentation",
                "application/vnd.ms-excel",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
            ];

        public override async Task<IEnumerable<ChatMessageContentPart>> OnConvertAsync(DocumentAttachment attachment, string content)
        {
            if (attachment == null) throw new ArgumentNullException(nameof(attachment));

            var images = new List<byte[]>();
            var builder = new StringBuilder();
            builder.Append(content);
            string markdown = string.Empty;
            // Lower-cased so that "Deck.PPTX" matches ".pptx". A null FileName gives a null
            // extension and falls to the default case.
            var ext = System.IO.Path.GetExtension(attachment.FileName)?.ToLowerInvariant();

            // Only the three Open XML extensions are extracted. Any other extension, including
            // .doc, .ppt and .xls, yields the placeholder text "[Unsupported document type]" and
            // no images.
            switch (ext)
            {
                case ".docx":
                    markdown = await ExtractWordMarkdownWithImages(attachment.Data, images).ConfigureAwait(false);
                    break;
                case ".pptx":
                    markdown = await ExtractPowerPointMarkdownWithImages(attachment.Data, images).ConfigureAwait(false);
                    break;
                case ".xlsx":
                    markdown = await ExtractExcelMarkdown(attachment.Data).ConfigureAwait(false);
                    break;
                default:
                    markdown = "[Unsupported document type]";
                    break;
            }
            builder.Append(markdown);

            // The summary lists each image by position and byte size. For example, two images of
            // 1200 and 300 bytes give "[Document embedded 2 file(s): Image1 - size: 1200, Image2 -
            // size: 300]", whose numbering matches the ![ImageN] placeholders in the text.
            var parts = new List<ChatMessageContentPart>
            {
                ChatMessageContentPart.CreateTextPart(builder.ToString()),
                ChatMessageContentPart.CreateTextPart(
                    "\n[Document embedded " + images.Count + " file(s): " +
                    string.Join(", ", images.Select((img,n)=>$"Image{n+1} - size: {img.Length}")) + "]")
            };
            // Image parts follow in list order, so the Nth image part is ImageN in the text.
            foreach (var img in images)
            {
                var imgData = new BinaryData(img);
                parts.Add(ChatMessageContentPart.CreateImagePart(imgData, GetImageMediaType(img), ChatImageDetailLevel.Auto));
            }
            return parts;
        }

        /// <summary>
        /// Chooses the media type from leading bytes, checking the JPEG, GIF, EMF (at the start and
        /// at offset 40) and BMP signatures in turn. Any other payload, whether a real PNG or an
        /// unrecognized format, is labelled image/png. Each length check comes first, so short
        /// arrays are never indexed past their end.
        /// </summary>
        private static string GetImageMediaType(byte[] img)
        {
            if (img.Length >= 3 && img[0] == 0xFF && img[1] == 0xD8 && img[2] == 0xFF) return "image/jpeg";
            if (img.Length >= 4 && img[0] == (byte)'G' && img[1] == (byte)'I' && img[2] == (byte)'F' && img[3] == (byte)'8') return "image/gif";
            if (img.Length >= 44 && img[0] == 0x01 && img[1] == 0 && img[2] == 0 && img[3] == 0
                && img[40] == 0x20 && img[41] == 0x45 && img[42] == 0x4D && img[43] == 0x46) return "image/emf";
            if (img.Length >= 2 && img[0] == (byte)'B' && img[1] == (byte)'M') return "image/bmp";
            return "image/png";
        }

        /// <summary>
        /// Walks the body's elements in document order. A paragraph is reached before its runs, so
        /// its line break is written ahead of its text, and the text runs inside it are joined with
        /// no separator.
        /// </summary>
        public static async Task<string> ExtractWordMarkdownWithImages(byte[] docBytes, List<byte[]> images)
        {
            if (docBytes == null) throw new ArgumentNullException("docBytes");
            if (images == null) throw new ArgumentNullException("images");
            // Cleared so that list positions line up with placeholder numbers starting at 1.
            images.Clear();

            StringBuilder builder = new StringBuilder();
            int imageIndex = 1;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(docBytes))
            {
                using (WordprocessingDocument doc = WordprocessingDocument.Open(ms, false))
                {
                    // Null when the package has no main document part; the loop then throws, and
                    // the base class logs the error and returns null.
                    Body body = doc.MainDocumentPart?.Document.Body;
                    foreach (var element in body.Descendants<OpenXmlElement>())
                    {
                        // Text
                        if (element is Text text)
                        {
                            builder.Append(text.Text);
                        }
                        // Images (Drawing)
                        else if (element is Drawing drawing)
                        {
                            // Only the first picture of each drawing is taken, so a drawing with
                            // several pictures yields one image and one placeholder.
                            var blip = drawing.Descendants<Blip>().FirstOrDefault();
                            if (blip != null && blip.Embed?.Value != null)
                            {
                                // The blip holds a relationship id that is resolved on the main
                                // part. A target that is not an image part makes the cast throw.
                                var imgPart = (ImagePart)doc.MainDocumentPart.GetPartById(blip.Embed.Value);
                                using (var stream = imgPart.GetStream())
                                using (var msImg = new System.IO.MemoryStream())
                                {
                                    await stream.CopyToAsync(msImg).ConfigureAwait(false);
                                    images.Add(msImg.ToArray());
                                }
                                builder.AppendLine($"\n![Image{imageIndex}]");
                                imageIndex++;
                            }
                        }
                        // Paragraph
                        else if (element is Paragraph)
                        {
                            builder.AppendLine();
                        }
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads slides in the presentation's slide list order, each under a "# Slide n" heading.
        /// Each text run is written on its own line, so a sentence split across runs spans several
        /// lines. A slide's images come after all of its text, and image numbering carries on
        /// across slides.
        /// </summary>
        public static async Task<string> ExtractPowerPointMarkdownWithImages(byte[] pptBytes, List<byte[]> images)
        {
            if (pptBytes == null) throw new ArgumentNullException("pptBytes");
            if (images == null) throw new ArgumentNullException("images");
            // Cleared for the same reason as in the Word extractor: list positions must match the
            // placeholder numbers.
            images.Clear();

            StringBuilder builder = new StringBuilder();
            int slideIndex = 1;
            int imageIndex = 1;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(pptBytes))
            {
                using (PresentationDocument ppt = PresentationDocument.Open(ms, false))
                {
                    PresentationPart presentationPart = ppt.PresentationPart;
                    foreach (var slideIdElem in presentationPart.Presentation.SlideIdList.Elements<SlideId>())
                    {
                        var slidePart = (SlidePart)presentationPart.GetPartById(slideIdElem.RelationshipId);
                        builder.AppendLine($"# Slide {slideIndex}");

                        foreach (var text in slidePart.Slide.Descendants<DocumentFormat.OpenXml.Drawing.Text>())
                        {
                            builder.AppendLine(text.Text);
                        }

                        foreach (var blip in slidePart.Slide.Descendants<Blip>())
                        {
                            // Blips with no embedded relationship are skipped and produce neither
                            // an image nor a placeholder.
                            if (blip.Embed != null)
                            {
                                var imgPart = (ImagePart)slidePart.GetPartById(blip.Embed.Value);
                                using (var stream = imgPart.GetStream())
                                using (var msImg = new System.IO.MemoryStream())
                                {
                                    await stream.CopyToAsync(msImg).ConfigureAwait(false);
                                    images.Add(msImg.ToArray());
                                }
                                builder.AppendLine($"\n![Image{imageIndex}]");
                                imageIndex++;
                            }
                        }
                        slideIndex++;
                        builder.AppendLine();
                    }
                }
            }
            return builder.ToString();
        }


        /// <summary>
        /// Each worksheet part becomes a "## Sheet" block with no sheet name. Each row becomes a "|
        /// a | b |" line built only from the cells present in the XML, with no padding for absent
        /// cells, so a row holding only A1 and C1 gives two values. Nothing is actually awaited;
        /// the await only satisfies the async signature.
        /// </summary>
        public static async Task<string> ExtractExcelMarkdown(byte[] xlsBytes)
        {
            if (xlsBytes == null) throw new ArgumentNullException("xlsBytes");

            StringBuilder builder = new StringBuilder();

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(xlsBytes))
            {
                using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Open(ms, false))
                {
                    WorkbookPart wbPart = spreadSheet.WorkbookPart;
                    foreach (var wsPart in wbPart.WorksheetParts)
                    {
                        Worksheet worksheet = wsPart.Worksheet;
                        builder.AppendLine("## Sheet");
                        foreach (var row in worksheet.Descendants<Row>())
                        {
                            List<string> cells = new List<string>();
                            foreach (var cell in row.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                            {
                                cells.Add(GetCellValue(cell, wbPart));
                            }
                            builder.AppendLine("| " + string.Join(" | ", cells) + " |");
                        }
                        builder.AppendLine();
                    }
                }
            }
            await Task.CompletedTask;
            return ProcessMarkdownTable(builder.ToString());
        }

        /// <summary>
        /// Returns a cell's text. With no stored value, it returns the inline string or empty. A
        /// shared-string index is looked up in the table, so "3" reads the fourth entry. Any other
        /// value is returned as stored, so numbers and dates come back raw, for example a date as
        /// its serial number.
        /// </summary>
        private static string GetCellValue(DocumentFormat.OpenXml.Spreadsheet.Cell cell, WorkbookPart wbPart)
        {
            if (cell.CellValue == null)
                return cell.DataType != null && cell.DataType == CellValues.InlineString ? cell.InlineString?.InnerText ?? string.Empty : string.Empty;
            string value = cell.CellValue.InnerText;
            if (cell.DataType != null && cell.DataType == CellValues.SharedString)
            {
                var sharedStringPart = wbPart.SharedStringTablePart;
                // Without a shared-string part, the raw index text is returned.
                if (sharedStringPart != null)
                {
                    return sharedStringPart.SharedStringTable.ElementAt(int.Parse(value)).InnerText;
                }
            }
            return value;
        }


        /// <summary>
        /// Normalizes the extracted table text: tabs become spaces, every line ending becomes \n,
        /// and a blank line that follows another blank line is dropped. The trimmed, pipe-stripped
        /// copy only decides whether a line counts as blank. The line that is kept is the original,
        /// so a row such as "| a | b |" comes out unchanged.
        /// </summary>
        public static string ProcessMarkdownTable(string input)
        {
            string[] lines = input.Replace("\t", " ")
                                   .Split(["\r\n", "\r", "\n"], StringSplitOptions.None);
            List<string> cleaned = [];
            bool lastWasEmpty = false;

            foreach (var line in lines)
            {
                string l = line.Trim();
                // strip out leading "| " if present
                if (l.StartsWith("| "))
                    l = l.Substring(2);
                // strip trailing " |" if present
                if (l.EndsWith(" |"))
                    l = l.Substring(0, l.Length - 2);
                // replace internal delimiters
                l = l.Replace(" | ", "\t");

                bool isEmpty = string.IsNullOrWhiteSpace(l);
                // Example: the lines "| x |", "", "", "## Sheet" keep a single blank line between
                // the row and the heading. A first blank line at the very start is kept, because
                // lastWasEmpty starts false.
                if (!(isEmpty && lastWasEmpty))
                {
                    cleaned.Add(line);
                }
                lastWasEmpty = isEmpty;
            }

            return String.Join("\n", cleaned);
        }
    }
}

/*
 * Converts office documents to Markdown by running the external MarkItDown command-line tool as a
 * child process. OnConvertAsync takes the attachment's file extension and calls
 * ConvertFileToMarkdownAsync. It returns the caller's content followed by the Markdown as one text
 * part. That path writes the bytes to a uniquely named file in DataDirectory, has the tool write
 * Markdown to a second file, then reads it back. ConvertToMarkdownAsync instead pipes the bytes
 * through standard input and output. Both paths share the executable location and throw when the
 * tool exits with a non-zero code.
 */
using Attain.Module.AI.Storage;
using OpenAI.Chat;
using System.Diagnostics;

namespace Attain.Module.AI.Core.Converters;

public class MarkItDownStreamConverter : ChatMessageContentPartConverterBase
{
    /// <summary>
    /// The directory where input and output files are temporarily stored.
    /// </summary>
    private static readonly string DataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory")?.ToString() ?? Path.GetTempPath();

    /// <summary>
    /// The path to the MarkItDown executable file.
    /// Please refer to the MarkItDown source code for deployment instructions: https://github.com/microsoft/markitdown
    /// </summary>
    private static readonly string Markitdown = Environment.GetEnvironmentVariable("MARKITDOWN_PATH") ?? @"C:\Python313\Scripts\markitdown.exe";

    public MarkItDownStreamConverter(Attain.Contract.Logging.ILog log) : base(log) { }
    /// <summary>
    /// Extensions are listed without a leading dot, the same form OnConvertAsync derives from the
    /// file name.
    /// </summary>
    public override string[] SupportedFileTypes => new[] { "doc", "docx", "ppt", "pptx", "xls", "xlsx" };
    public override string[] SupportedContentTypes => new[]
    {
        "application/msword",
        "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        "application/vnd.ms-powerpoint",
        "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        "application/vnd.ms-excel",
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
    };

    /// <summary>
    /// The Markdown is appended directly after content with no separator, so any spacing between
    /// them must already be in content.
    /// </summary>
    public override async Task<IEnumerable<ChatMessageContentPart>> OnConvertAsync(GAIChatAttachment attachment, string content)
    {
        if (attachment == null)
            throw new ArgumentNullException(nameof(attachment), "attachment cannot be null");
        var sb = new System.Text.StringBuilder();
        sb.Append(content);
        // Derives the extension the tool uses to pick a format: "report.docx" gives "docx", while
        // a name with no extension, or a null name, gives an empty string.
        var extension = System.IO.Path.GetExtension(attachment.FileName)?.TrimStart('.') ?? "";
        var markdown = await ConvertFileToMarkdownAsync(attachment.Data, extension);
        sb.Append(markdown);
        return new ChatMessageContentPart[] { ChatMessageContentPart.CreateTextPart(sb.ToString()) };
    }
    #region Commons

    /// <summary>
    /// Converts byte array to Markdown by passing file data via stdin.
    /// </summary>
    /// <param name="documentBytes">Byte array of the file data.</param>
    /// <param name="inputExtension">File extension (to specify format like excel, word, ppt)</param>
    /// <param name="contentType">Optional content type (e.g. "application/vnd.openxmlformats-officedocument.wordprocessingml.document")</param>
    /// <returns>Converted Markdown string.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the markitdown process exits with a non-zero code.</exception>
    public static async Task<string> ConvertToMarkdownAsync(
        byte[] documentBytes,
        string inputExtension,
        string? contentType = null)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = Markitdown,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = System.Text.Encoding.UTF8
        };
        // The tool reads an unnamed stream here, so -x passes the extension as a format hint, and
        // -m adds the content type only when one is given.
        startInfo.ArgumentList.Add("-x");
        startInfo.ArgumentList.Add(inputExtension ?? "");
        if (!string.IsNullOrEmpty(contentType))
        {
            startInfo.ArgumentList.Add("-m");
            startInfo.ArgumentList.Add(contentType);
        }
        var process = new Process();
        process.StartInfo = startInfo;
        using (process)
        {
            process.Start();
            await process.StandardInput.BaseStream.WriteAsync(documentBytes, 0, documentBytes.Length);
            // Closing standard input signals end of data; without it the tool would keep waiting
            // for more input and never produce output.
            process.StandardInput.Close(); // Signal EOF

            var markdown = await process.StandardOutput.ReadToEndAsync();
            var error = await process.StandardError.ReadToEndAsync();
            process.WaitForExit();

            // A non-zero exit code is reported with the captured standard error text; otherwise
            // standard output is the Markdown.
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"markitdown process failed with exit code {process.ExitCode}: {error}");
            }

            return markdown;
        }
    }

    /// <summary>
    /// Converts a document byte array to Markdown format using MarkItDown,
    /// and returns the converted Markdown string. After a successful conversion the temporary
    /// input and output files are deleted before returning.
    /// </summary>
    /// <param name="documentBytes">The byte array of the input document (e.g., DOCX, XLSX, PPTX).</param>
    /// <param name="inputExtension">The file extension of the input document (e.g., "docx", "xlsx").</param>
    /// <returns>The converted Markdown string.</returns>
    /// <exception cref="System.IO.IOException">Thrown when a file I/O error occurs during the conversion process.</exception>
    /// <exception cref="Exception">Thrown when MarkItDown exits with a non-zero code.</exception>
    public static async Task<string> ConvertFileToMarkdownAsync(
        byte[] documentBytes,
        string inputExtension)
    {
        // The extension becomes part of a file name, so characters invalid in file names are
        // rejected before any file is created.
        if (inputExtension != null && inputExtension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new ArgumentException("The file extension contains invalid characters.", nameof(inputExtension));
        string inputFilePath = Path.Combine(DataDirectory, $"input_{Guid.NewGuid()}.{inputExtension}");
        // Input and output get separate GUIDs, so concurrent conversions, and the two files of one
        // conversion, never share a path.
        string outputFilePath = Path.Combine(DataDirectory, $"input_{Guid.NewGuid()}.md");
        await WriteToFile(inputFilePath, documentBytes);
        var startInfo = new ProcessStartInfo
        {
            FileName = Markitdown,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // Passes the input file path and, after -o, the output file path; the Markdown is read
        // from that file, not from standard output.
        startInfo.ArgumentList.Add(inputFilePath);
        startInfo.ArgumentList.Add("-o");
        startInfo.ArgumentList.Add(outputFilePath);
        string text;
        try
        {
            using var process = Process.Start(startInfo);
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            process.WaitForExit();

            string output = await outputTask;
            string error = await errorTask;

            if (process.ExitCode != 0)
                throw new Exception("MarkItDown failed: " + error);

            // Read as UTF-8; both temporary files are deleted whether or not the conversion succeeds.
            text = File.ReadAllText(outputFilePath, System.Text.Encoding.UTF8);
        }
        finally
        {
            File.Delete(inputFilePath);
            File.Delete(outputFilePath);
        }
        return text;
    }

    private static async Task WriteToFile(string filePath, byte[] documentBytes)
    {
        using var fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
        using var sw = new StreamWriter(fs);
        // Writes through the underlying FileStream from offset zero, bypassing the StreamWriter's
        // text encoding, so the bytes land unchanged.
        sw.BaseStream.Seek(0, SeekOrigin.Begin);
        await sw.BaseStream.WriteAsync(documentBytes, 0, documentBytes.Length);
        sw.Flush();
        sw.Close();
    }

    #endregion
}

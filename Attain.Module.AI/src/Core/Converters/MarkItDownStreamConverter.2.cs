/*
 * Converts Office attachments to Markdown by running the external MarkItDown tool as a child
 * process, and returns the caller's content followed by that Markdown as one text part.
 * OnConvertAsync strips the dot from the file extension and calls ConvertFileToMarkdownAsync. That
 * method writes the bytes to a uniquely named file in DataDirectory, has the tool write Markdown
 * to a second file, reads it back and deletes both files. ConvertToMarkdownAsync instead pipes the
 * bytes through standard input and output. Both methods use the same executable path and throw
 * when the tool exits with a non-zero code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using OpenAI.Chat;
using DocumentAttachment = Attain.Module.AI.Storage.GAIChatAttachment;
using Attain.Contract.Logging;

namespace Attain.Module.AI.Core.Converters
{
    public class MarkItDownStreamConverter(ILog log) : ChatMessageContentPartConverterBase(log)
    {
        /// <summary>
        /// The extensions carry no leading dot, which matches the form OnConvertAsync passes on to
        /// the tool.
        /// </summary>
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
            if (attachment == null) throw new ArgumentNullException("attachment", "attachment cannot be null");

            var builder = new StringBuilder();
            builder.Append(content);
            // "Data.XLSX" gives "XLSX" with its case kept, while a null file name or a name with
            // no extension gives an empty string.
            var extension = Path.GetExtension(attachment.FileName)?.TrimStart('.') ?? "";
            // Any exception from the tool or from file I/O reaches the caller unchanged, because
            // nothing here catches it.
            string markdown = await ConvertFileToMarkdownAsync(attachment.Data, extension);
            builder.Append(markdown);

            // Only text comes back; unlike the Open XML converter, this path adds no image parts.
            return new List<ChatMessageContentPart>
            {
                ChatMessageContentPart.CreateTextPart(builder.ToString())
            };
        }

        /// <summary>
        /// Gets the data directory for storing temporary files.
        /// </summary>
        private static readonly string DataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory")?.ToString() ?? Path.GetTempPath();

        /// <summary>
        /// The path to the markitdown executable.
        /// </summary>
        private static readonly string Markitdown = Environment.GetEnvironmentVariable("MARKITDOWN_PATH") ?? @"C:\Python313\Scripts\markitdown.exe";

        /// <summary>
        /// Converts a document (as byte array) to Markdown using the MarkItDown library via stdin/stdout.
        /// </summary>
        /// <param name="documentBytes">The document content as a byte array.</param>
        /// <param name="inputExtension">The file extension (should match what you'd use as an -x param, e.g., "pdf").</param>
        /// <param name="contentType">Optional MIME type (e.g., "application/pdf").</param>
        /// <returns>Markdown output as string.</returns>
        public static async Task<string> ConvertToMarkdownAsync(byte[] documentBytes, string inputExtension, string? contentType = null)
        {
            // Prepare process start info
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = Markitdown,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // The -x value tells the tool the format of the unnamed stream. An empty or null
            // extension still adds the flag with an empty value.
            psi.ArgumentList.Add("-x");
            psi.ArgumentList.Add(inputExtension ?? string.Empty);
            // The -m pair is added only for a non-empty content type, so null and "" behave the
            // same.
            if (!string.IsNullOrEmpty(contentType))
            {
                psi.ArgumentList.Add("-m");
                psi.ArgumentList.Add(contentType);
            }
            using (Process process = new Process { StartInfo = psi })
            {
                process.Start();

                // Write input bytes to process stdin
                await process.StandardInput.BaseStream.WriteAsync(documentBytes, 0, documentBytes.Length);
                // Closing standard input marks the end of the data; until then the tool keeps
                // waiting for more input.
                process.StandardInput.Close();

                // Read outputs
                string markdown = await process.StandardOutput.ReadToEndAsync();
                string errors = await process.StandardError.ReadToEndAsync();
                // The process must have exited before ExitCode can be read, so the wait comes
                // before the check.
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new System.InvalidOperationException($"markitdown process failed with exit code {process.ExitCode}: {errors}");

                return markdown;
            }
        }


        /// <summary>
        /// Converts a document to Markdown using temporary input and output files.
        /// </summary>
        public static async Task<string> ConvertFileToMarkdownAsync(byte[] documentBytes, string inputExtension)
        {
            // Input and output get separate GUIDs, so neither concurrent calls nor the two files
            // of one call share a path. The output is also named input_ but ends in .md.
            string inputFilePath = Path.Combine(DataDirectory, $"input_{Guid.NewGuid()}.{inputExtension}");
            string outputFilePath = Path.Combine(DataDirectory, $"input_{Guid.NewGuid()}.md");
            // The bytes are written in full before the process starts, because the tool reads the
            // input by path.
            await WriteToFile(inputFilePath, documentBytes);

            var psi = new ProcessStartInfo
            {
                FileName = Markitdown,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            psi.ArgumentList.Add(inputFilePath);
            psi.ArgumentList.Add("-o");
            psi.ArgumentList.Add(outputFilePath);
            try
            {
                using (System.Diagnostics.Process process = Process.Start(psi)!)
                {
                    // Reading standard error starts before standard output is awaited, so both
                    // pipes drain at once. Otherwise a full error buffer could stall the child
                    // while it writes.
                    var errTask = process.StandardError.ReadToEndAsync();
                    await process.StandardOutput.ReadToEndAsync();
                    var err = await errTask;
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new Exception("MarkItDown failed: " + err);
                    }
                }
                // The Markdown comes from the output file, read as UTF-8; anything printed to
                // standard output is thrown away.
                string markdown = File.ReadAllText(outputFilePath, Encoding.UTF8);

                return markdown;
            }
            finally
            {
                // These deletes run on success and on failure. File.Delete does not throw when a
                // file was never created.
                File.Delete(inputFilePath);
                File.Delete(outputFilePath);
            }
        }

        // Helper method for writing document bytes to a file
        private static async Task WriteToFile(string filePath, byte[] documentBytes)
        {
            // With a fresh GUID name, OpenOrCreate creates a new file here.
            using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
            using (var sw = new StreamWriter(fs))
            {
                // The write goes straight to the underlying FileStream from offset zero, which
                // skips the writer's text encoding, so the file holds the exact input bytes.
                sw.BaseStream.Seek(0, SeekOrigin.Begin);
                await sw.BaseStream.WriteAsync(documentBytes, 0, documentBytes.Length);
                sw.Flush();
                sw.Close();
            }
        }
    }
}

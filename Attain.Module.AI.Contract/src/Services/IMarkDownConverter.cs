/*
 * Converts document bytes to markdown, given the input file extension.
 */
namespace Attain.Module.AI.Contract.Services;

public interface IMarkdownConverter
{
    Task<string> ConvertFileToMarkdownAsync(byte[] documentBytes, string inputExtension);
}

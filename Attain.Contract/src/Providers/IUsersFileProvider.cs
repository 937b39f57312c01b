/*
 * Pairs sync and async calls to list a directory and fetch files; the latest-file result is a
 * nullable pair of name and bytes, so check HasValue before reading it.
 */
namespace Attain.Contract.Providers;

public interface IUsersFileProvider
{
    KeyValuePair<string, byte[]>? DownloadLatestFile();

    Task<KeyValuePair<string, byte[]>?> DownloadLatestFileAsync();

    string[] ListDirectoryContent();

    Task<string[]> ListDirectoryContentAsync();

    string DownloadFileContent(string fileName);

    Task<string> DownloadFileContentAsync(string fileName);

    string TimeZoneDateToString();
}

/*
 * A single async call reports progress as a type, a message and optional data, which defaults to
 * null.
 */
namespace Attain.Contract;

public interface IProgressHandler
{
    Task ReportProgressAsync(string type, string message, object data = null);
}

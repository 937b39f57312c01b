/*
 * A full help resource with its raw bytes and MIME type; Size is a stored value, not computed from
 * Data.
 */
namespace Attain.Contract.Models;

public class HelpResourceModel
{
    public int Id { get; set; }

    public string InternalRef { get; set; }

    public string MimeType { get; set; }

    public byte[] Data { get; set; }

    public long Size { get; set; }
}

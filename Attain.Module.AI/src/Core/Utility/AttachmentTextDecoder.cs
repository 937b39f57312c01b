namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Pure helper deciding whether a blob's bytes should be fed to the model as
/// inline text.
/// </summary>
public static class AttachmentTextDecoder
{
    /// <summary>
    /// True when the data is plausibly a text file: valid UTF-8, no NUL bytes
    /// (a universal binary tell), and not dominated by replacement characters.
    /// </summary>
    public static bool TryDecodeText(byte[] data, out string text)
    {
        text = string.Empty;
        if (data == null || data.Length == 0)
        {
            return false;
        }

        // UTF-8 without throw-on-invalid substitutes U+FFFD for bad sequences.
        var decoded = System.Text.Encoding.UTF8.GetString(data);

        // NUL bytes never appear in text; PDFs, images, and office zips do.
        if (decoded.Contains('\0'))
        {
            return false;
        }

        // A handful of replacement chars can be legitimate text (a stray emoji,
        // a BOM); a flood of them means the file wasn't UTF-8.
        var replacements = 0;
        foreach (var c in decoded)
        {
            if (c == '\uFFFD')
            {
                replacements++;
            }
        }
        if (replacements > decoded.Length / 20)
        {
            return false;
        }

        text = decoded;
        return true;
    }
}

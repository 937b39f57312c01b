/*
 * Accepts bytes as text only when they are non-empty and decode as UTF-8 with no NUL character and
 * at most one in twenty characters replaced.
 */
using System.Text;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Decodes attachment file bytes as text. UTF-8 bytes are accepted unless they look binary — NULs,
/// or more than 5% replacement characters — so a misidentified data blob never lands as mojibake
/// in the model's context.
/// </summary>
public static class AttachmentTextDecoder
{
	public static bool TryDecodeText(byte[] data, out string text)
	{
		text = string.Empty;
		if (data == null || data.Length == 0) return false;

		var decoded = Encoding.UTF8.GetString(data);
		if (decoded.Contains('\0'))
			return false;

		int replacements = 0;
		foreach (char c in decoded)
			if (c == '\uFFFD') replacements++;
		// This uses integer division, so 100 characters allow 5 replacements, and under 20
		// characters any replacement fails.
		if (replacements > decoded.Length / 20)
			return false;

		text = decoded;
		return true;
	}
}

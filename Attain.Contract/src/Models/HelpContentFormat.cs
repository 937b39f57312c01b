/*
 * Text is 0, so content with no format given is treated as plain text.
 */
namespace Attain.Contract.Models;

public enum HelpContentFormat
{
    Text = 0,
    Markdown = 1,
    HTML = 2,
    JSON = 3
}

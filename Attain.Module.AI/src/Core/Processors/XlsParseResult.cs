/*
 * Carries a Markdown string together with an integer size.
 */
namespace Attain.Module.AI.Core.Processors
{
    public class XlsParseResult
    {
        public string Markdown { get; set; }
        public int Size { get; set; }
    }
}

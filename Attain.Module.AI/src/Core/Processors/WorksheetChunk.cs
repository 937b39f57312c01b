/*
 * Holds one chunk of text with its index, summary, token count, start and end positions and a
 * range string, as settable properties with no behaviour.
 */
namespace Attain.Module.AI.Core.Processors
{
    public class WorksheetChunk
    {
        public int Index { get; set; }
        public string Summary { get; set; }
        public string Content { get; set; }
        public int TokenCount { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public string Range { get; set; }
    }
}

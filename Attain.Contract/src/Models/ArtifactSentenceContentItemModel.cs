/*
 * One sentence of an artifact with its position, whether it is linked, the link type and whether
 * the link is confirmed.
 */
namespace Attain.Contract.Models;

public class ArtifactSentenceContentItemModel
{
    public int ArtifactSentenceId { get; set; }
    public int ParagraphNumber { get; set; }
    public int SentenceNumber { get; set; }
    public string Text { get; set; }
    public bool Linked { get; set; }
    public string LinkType { get; set; }
    public bool Confirmed { get; set; }
}

/*
 * One sentence-level link: the sentence id, its paragraph and sentence numbers, an optional page
 * and match score, the text, a reason, a link type and a confirmation flag.
 */
namespace Attain.Contract.Models;

public class AchSentenceLinkModel
{
    public int LinkId { get; set; }
    public int ArtifactSentenceId { get; set; }
    public int ParagraphNumber { get; set; }
    public int SentenceNumber { get; set; }
    public int? Page { get; set; }
    public string Text { get; set; }
    public string Reason { get; set; }
    public double? MatchScore { get; set; }
    public string LinkType { get; set; }
    public bool Confirmed { get; set; }
}

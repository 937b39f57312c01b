/*
 * Summarises one linked source: whether it is accepted, and how many chunks and sentences it has.
 */
namespace Attain.Contract.Models;

public class AchLinkedSourceModel
{
    public int SourceId { get; set; }
    public string SourceTitle { get; set; }
    public bool Accepted { get; set; }
    public int ChunkCount { get; set; }
    public int SentenceCount { get; set; }
}

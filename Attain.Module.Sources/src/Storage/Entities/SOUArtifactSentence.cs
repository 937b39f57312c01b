using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// A sentence extracted from document text, used for embedding/indexing purposes.
/// Indicates the paragraph and sentence number where the sentence is found in the document.
/// </summary>
public class SOUArtifactSentence : SharedVersionable<int>
{
    /// <summary>
    /// Database-generated identifier for the sentence.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Foreign key to SOUArtifactText.
    /// </summary>
    [ForeignKey("ArtifactText")]
    public int ArtifactTextId { get; set; }

    /// <summary>
    /// Navigation property to SOUArtifactText.
    /// </summary>
    public virtual SOUArtifactText ArtifactText { get; set; } = null!;

    /// <summary>
    /// The paragraph number where this sentence is found.
    /// </summary>
    public int ParagraphNumber { get; set; }

    /// <summary>
    /// The sentence number within the paragraph or document.
    /// </summary>
    public int SentenceNumber { get; set; }

    /// <summary>
    /// Start character offset in the parent text (inclusive, 0-based).
    /// </summary>
    public int StartChar { get; set; }

    /// <summary>
    /// End character offset in the parent text (exclusive, 0-based).
    /// </summary>
    public int EndChar { get; set; }

    /// <summary>
    /// The text content of the sentence.
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Binary column. Stores a float[] vector packed as bytes.
    /// Access via SetEmbedding/GetEmbedding helpers.
    /// </summary>
    public byte[]? Embedding { get; set; }

    /// <summary>
    /// Sets the embedding from a float[] vector.
    /// </summary>
    /// <param name="vector">The embedding vector to store.</param>
    public void SetEmbedding(float[]? vector)
    {
        if (vector == null)
        {
            Embedding = null;
            return;
        }

        var bytes = new byte[vector.Length * sizeof(float)];
        Buffer.BlockCopy(vector, 0, bytes, 0, bytes.Length);
        Embedding = bytes;
    }

    /// <summary>
    /// Gets the embedding as a float[] vector.
    /// </summary>
    /// <returns>The embedding vector, or null if not set.</returns>
    public float[]? GetEmbedding()
    {
        if (Embedding == null || Embedding.Length == 0)
            return null;

        var floats = new float[Embedding.Length / sizeof(float)];
        Buffer.BlockCopy(Embedding, 0, floats, 0, Embedding.Length);
        return floats;
    }

    /// <summary>
    /// Optional; your embedding worker may set.
    /// </summary>
    public int? TokenCount { get; set; }
}

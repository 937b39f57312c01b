/*
 * Reports one test comparing two texts by embedding. It holds success or an error, the inputs, the
 * model deployment and endpoint, and each embedding's length, norm, sample and timing. It also
 * holds the cosine similarity, its category, the threshold, whether a signal would trigger, and
 * warnings.
 */
namespace Attain.Contract.Models;

public class SemanticSimilarityTestResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime TestedAt { get; set; }
    
    // Input
    public string Text1 { get; set; } = null!;
    public string Text2 { get; set; } = null!;
    
    // Configuration
    public string ModelDeployment { get; set; } = null!;
    public string Endpoint { get; set; } = null!;
    
    // Results
    public int Embedding1Length { get; set; }
    public int Embedding2Length { get; set; }
    public double Embedding1Norm { get; set; }
    public double Embedding2Norm { get; set; }
    public string Embedding1Sample { get; set; } = null!;
    public string Embedding2Sample { get; set; } = null!;
    public double Embedding1GenerationTimeMs { get; set; }
    public double Embedding2GenerationTimeMs { get; set; }
    
    // Similarity
    public double CosineSimilarity { get; set; }
    public string SimilarityCategory { get; set; } = null!;
    public double CurrentThreshold { get; set; }
    /// <summary>
    /// Set by whoever fills the result, not computed here from CosineSimilarity and
    /// CurrentThreshold.
    /// </summary>
    public bool WouldTriggerSignal { get; set; }
    
    // Warnings
    public List<string> Warnings { get; set; } = new();
}

namespace Attain.Contract.Models;

public class SignalBatchEvaluationResult
{
    public DateTime StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public double TotalDurationSeconds { get; set; }
    public string? ServerName { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }

    // Model 1: Outcome at Risk (Achievement signal)
    public int OutcomeRiskProcessed { get; set; }
    public double OutcomeRiskDurationSeconds { get; set; }
    
    // Model 2: Ownership Accountability (Individual signal)
    public int OwnershipAccountabilityProcessed { get; set; }
    public double OwnershipAccountabilityDurationSeconds { get; set; }
    
    // Model 3: Dependency Fragility (Individual signal)
    public int DependencyFragilityProcessed { get; set; }
    public double DependencyFragilityDurationSeconds { get; set; }
    
    // Model 4: Missing Coverage (Individual signal)
    public int MissingCoverageProcessed { get; set; }
    public double MissingCoverageDurationSeconds { get; set; }
}

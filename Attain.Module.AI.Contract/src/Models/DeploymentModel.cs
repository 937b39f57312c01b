namespace Attain.Module.AI.Contract.Models;

public class DeploymentModel
{
    public int Id { get; set; }
    public string Host { get; set; }
    public string Name { get; set; }
    public string APIKey { get; set; }
    /// <summary>Wire-only: true when a secret is configured; the secret itself is never exposed.</summary>
    public bool HasAPIKey { get; set; }
    public bool Active { get; set; }
    public bool Preview { get; set; }
    public Attain.Contract.Enums.DeploymentType Type { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime ModifiedAt { get; set; }
}

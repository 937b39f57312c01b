using System;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.E2M;

/// <summary>
/// Extension methods for converting between GAIChatDeployment entities and DeploymentModel
/// </summary>
public static class GAIChatDeploymentExtensions
{
    /// <summary>
    /// Converts a GAIChatDeployment entity to a DeploymentModel
    /// </summary>
    /// <param name="deployment">The GAIChatDeployment entity to convert</param>
    /// <returns>DeploymentModel or null if deployment is null</returns>
    public static DeploymentModel? ToModel(this GAIChatDeployment? deployment)
    {
        if (deployment == null)
            return null;

        return new DeploymentModel
        {
            Id = deployment.Id,
            Host = deployment.Host,
            Name = deployment.Name,
            APIKey = null, // Never expose API key in model for security
            HasAPIKey = !string.IsNullOrEmpty(deployment.APIKey), // Indicate if key exists without exposing it
            Active = deployment.Active,
            Preview = deployment.Preview,
            Type = deployment.Type,
            CreatedAt = deployment.CreatedAt,
            ModifiedAt = deployment.ModifiedAt
        };
    }
}

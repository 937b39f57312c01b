using System;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E;

/// <summary>
/// Extension methods for converting between DeploymentModel and GAIChatDeployment entities
/// </summary>
public static class DeploymentModelExtensions
{
    /// <summary>
    /// Converts a DeploymentModel to a GAIChatDeployment entity
    /// </summary>
    /// <param name="model">The DeploymentModel to convert</param>
    /// <returns>GAIChatDeployment entity or null if model is null</returns>
    public static GAIChatDeployment? ToEntity(this DeploymentModel? model)
    {
        if (model == null)
            return null;

        return new GAIChatDeployment
        {
            Id = model.Id,
            Host = model.Host,
            Name = model.Name,
            APIKey = model.APIKey,
            Active = model.Active,
            Preview = model.Preview,
            Type = model.Type
        };
    }

    /// <summary>
    /// Updates an existing GAIChatDeployment entity with values from a DeploymentModel
    /// </summary>
    /// <param name="model">The DeploymentModel with updated values</param>
    /// <param name="entity">The entity to update</param>
    public static void UpdateEntity(this DeploymentModel? model, GAIChatDeployment? entity)
    {
        if (model == null || entity == null)
            return;

        entity.Host = model.Host;
        entity.Name = model.Name;
        entity.Active = model.Active;
        entity.Preview = model.Preview;
        entity.Type = model.Type;

        // Only update API key if a new value is provided (not null or empty)
        if (!string.IsNullOrWhiteSpace(model.APIKey))
        {
            entity.APIKey = model.APIKey;
        }
    }
}

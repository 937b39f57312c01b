/*
 * Maps API deployment models onto stored deployment entities. On update, the stored API key
 * survives unless a non-blank replacement is supplied.
 */
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E
{
    public static class DeploymentModelExtensions
    {
        /// <summary>
        /// Converts a DeploymentModel to a GAIChatDeployment entity
        /// </summary>
        public static GAIChatDeployment ToEntity(this DeploymentModel model)
        {
            if (model == null) return null;
            
            // Unlike UpdateEntity, APIKey is copied as given, so a new deployment created without
            // a key stores null or empty.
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
        /// Updates an existing GAIChatDeployment entity from a DeploymentModel
        /// </summary>
        public static void UpdateEntity(this DeploymentModel model, GAIChatDeployment entity)
        {
            // Silently does nothing if either argument is null.
            if (model == null || entity == null) return;
            
            entity.Host = model.Host;
            entity.Name = model.Name;
            // Only update API key if a non-empty value is provided (never expose existing key to client)
            if (!string.IsNullOrWhiteSpace(model.APIKey))
            {
                entity.APIKey = model.APIKey;
            }
            // Example: a model whose APIKey is "   " updates Host, Name and the flags but keeps
            // the stored key.
            entity.Active = model.Active;
            entity.Preview = model.Preview;
            entity.Type = model.Type;
        }
    }
}

/*
 * Copies a workspace entity's id, title, active flag, production flag and type directly into a
 * workspace item model, with no lookups or conversions.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
    public static class CORWorkspaceExtensions
    {
        public static WorkspaceItemModel ToItemModel(this CORWorkspace corWorkspace)
        {
            return new WorkspaceItemModel
            {
                Id = corWorkspace.Id,
                Title = corWorkspace.Title,
                Active = corWorkspace.Active,
                Production = corWorkspace.Production,
                Type = corWorkspace.Type
            };
        }
    }
}

/*
 * One achievement network as listed: its title and description, workspace, whether it is active,
 * how many nodes it holds, and who created and last changed it when, with its version.
 */
using System;

namespace Attain.Contract.Models
{
    public class NetworkItemModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string? Description { get; set; }
        public int? WorkspaceId { get; set; }
        public bool Active { get; set; }
        public int NodeCount { get; set; }
        public DateTime CreatedAt { get; set; }
        public int CreatedBy { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int ModifiedBy { get; set; }
        public int Version { get; set; }
    }
}

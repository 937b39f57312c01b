/*
 * A usage record entity that meets IUsageEvidence and adds Frontend and a creation time, with
 * setters behind the interface's read-only view.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Attain.Storage.Logging.Entities
{
    public class SYSApiUsage : Evidence, IUsageEvidence
    {
        public override int Id { get; set; }
        public int Layer { get; set; }
        public string Component { get; set; }
        public string Method { get; set; }
        public string Params { get; set; }
        public string Performance { get; set; }
        public string Frontend { get; set; }
        /// <summary>
        /// CreatedAt is not part of IUsageEvidence, so code that reads through that interface
        /// cannot see it.
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }
}

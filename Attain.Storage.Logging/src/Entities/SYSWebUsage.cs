/*
 * A usage entity with exactly the five IUsageEvidence members plus the overridden Id; unlike
 * SYSApiUsage, it lacks Frontend and CreatedAt.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Logging.Entities
{
    public class SYSWebUsage : Evidence, IUsageEvidence
    {
        public override int Id { get; set; }
        public int Layer { get; set; }
        public string Component { get; set; }
        public string Method { get; set; }
        public string Performance { get; set; }
        public string Params { get; set; }
    }
}

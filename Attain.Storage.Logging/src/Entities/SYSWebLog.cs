/*
 * A minimal log entity holding only the level and message that ILogEvidence requires, beside the
 * overridden Id.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Logging.Entities
{
    public class SYSWebLog : Evidence, ILogEvidence
    {
        public override int Id { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
    }
}

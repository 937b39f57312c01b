/*
 * A log entity with level, message and creation time; unlike SYSApiLog and SYSWebLog, it does not
 * implement ILogEvidence.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Attain.Storage.Logging.Entities
{
    public class SYSAppLog : Evidence
    {
        public override int Id { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}

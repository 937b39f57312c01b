/*
 * Seeds two system jobs, both inactive, keyed by InternalRef through the base constructor. The
 * Schedule of each job mirrors the setting with the same InternalRef in
 * REFSettingSeedDataProvider, including the later Update.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Attain.Module.Communication.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    public class SYSJobSeedDataProvider : SeedDataProviderBase<SYSJob>
    {
        public SYSJobSeedDataProvider() : base(e => e.InternalRef)
        {
        }

        /// <summary>
        /// Returns true because both seeded jobs set Id explicitly, to 7 and 8, so these numbers
        /// must not clash with other SYSJob rows.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;

        /// <summary>
        /// The Update follows the New for job 7 and replaces its Schedule; job 8 keeps the schedule
        /// it is created with.
        /// </summary>
        public override IList<SeedItem<SYSJob>> GetEntities() =>
            new List<SeedItem<SYSJob>>()
            .New(new()
            {
                Id = 7,
                InternalRef = "job*communication-actions-scheduled-execute",
                Title = "Scheduled Communication Actions Execution",
                Schedule = "30 * * * *",
                Active = false,
                Type = JobType.System
            })
            .Update("job*communication-actions-scheduled-execute", a => a.Schedule = "0,30 * * * *")
            .New(new()
            {
                Id = 8,
                InternalRef = "job*auto-device-token-cleanup",
                Title = "Scheduled Device Token Cleanup",
                Schedule = "0 1 * * 0",
                Active = false,
                Type = JobType.System
            });
    }
}

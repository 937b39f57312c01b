/*
 * Abstract base for communication action handlers that pulls the cache, log factory and utility
 * factory from one shared dependency bundle and keeps a lazily created database context and an E2M
 * converter. Subclasses reach log and utility services through each factory's Value, and the
 * database only through Db. Its one helper, GetRelatedExtractIds, groups an extract with earlier
 * duplicate extracts whose Ids come right before it.
 */
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Module.Communication.Storage;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using NCrontab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Attain.Module.Communication.Core
{
    public abstract class CommunicationActionHandlerBase
    {
        protected readonly Lazy<CommunicationDbContext> _lazyDb;
        private readonly ExportFactory<ILog> _logService;
        private ExportFactory<IUtilityServices> _utilityServices;
        /// <summary>
        /// The context is only created the first time Db is read, so handlers that never query it
        /// don't open one.
        /// </summary>
        protected CommunicationDbContext Db => _lazyDb.Value;
        protected ILog Log => _logService.Value;
        protected IAttainCache Cache { get; set; }

        protected IUtilityServices Utility => _utilityServices.Value;
        protected E2MConverter E2M { get; set; }

        public CommunicationActionHandlerBase(CommunicationCoreDependencies coreDependencies, Lazy<CommunicationDbContext> lazyDb, E2MConverter e2M)
        {
            Cache = coreDependencies.Cache;
            _logService = coreDependencies.AsyncLogFactory;
            _lazyDb = lazyDb;
            _utilityServices = coreDependencies.UtilityServices;
            E2M = e2M;
        }


        /// <summary>
        /// Gets the Id of <paramref name="extract">extract</paramref> plus the Ids of directly preceding extracts with the same uri, size and source and zero total time, which are counted as duplicates
        /// </summary>
        /// <param name="extract"></param>
        /// <returns>Id of the extract plus the Ids of its related duplicates</returns>
        protected List<int> GetRelatedExtractIds(EXTExtract extract)
        {
            // The extract's own Id goes in first, so the list is never empty, even when nothing
            // matches or the query throws.
            List<int> other = new() { extract.Id };
            try
            {
                // Only lower Ids with the same uri, size and source and zero total time qualify,
                // sorted newest first so the loop can walk backwards.
                var query = Db.Set<EXTExtract>().Where(x=> x.Uri == extract.Uri && x.Size == extract.Size && x.Source==extract.Source && x.TotalTime==0 && x.Id < extract.Id).Select(x=>x.Id).OrderByDescending(x=>x).ToArray();
                if (query.Count() > 0)
                {
                    var x = extract.Id;
                    // Each match must be exactly one below the last Id taken: for Id 10 and
                    // matches [9, 8, 6], the list becomes [10, 9, 8].
                    for (int i = 0; i < query.Count(); i++)
                    {
                        x--;
                        if (query[i] == x)
                        {
                            other.Add(x);
                        }
                        else
                        {
                            // The first gap ends the run, so older matches beyond it are not
                            // counted as duplicates.
                            break;
                        }
                    }
                }
            }
            catch { }
            return other;
        }
    }
}

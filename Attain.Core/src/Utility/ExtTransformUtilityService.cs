/*
 * Pivots flat transform records, each holding one field value under a row number and field-name
 * id, into one individual model per row. PivotIndividualEntry loads the field-name table once into
 * a name-to-id map, groups the records by row and hands each group, with a lookup delegate, to the
 * private mapper. The async method runs the same work synchronously.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attain.Core.Contract.Utility;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IExtTransformUtilityService), typeof(IUtilityService))]
    public class ExtTransformUtilityService : UtilityService, IExtTransformUtilityService
    {
        public ExtTransformUtilityService(CoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        public async Task<ICollection<EtlIndividualModel>> PivotIndividualEntryAsync(ICollection<EXTTransform> transforms)
        {
            // The pivot finishes on the calling thread before the already-completed task is
            // returned.
            return await Task.FromResult(PivotIndividualEntry(transforms));
        }

        [LogBefore("gets a collection of etl individuals'")]
        public ICollection<EtlIndividualModel> PivotIndividualEntry(ICollection<EXTTransform> transforms)
        {
            // Reads the whole field-name table into memory; ToDictionary throws if two rows share
            // a name.
            var fn = this.Db.Set<EXTFieldName>().ToList().ToDictionary(x => x.Name, x => x.Id);
            // Returns the first value in the group whose field id matches the name; an unknown
            // name looks up id -1, so it gives null unless a record carries that id.
            Func<IGrouping<int, EXTTransform>, string, string> fod = (IGrouping<int, EXTTransform> g, string n) => g.FirstOrDefault(c => c.FieldNameId == (fn.ContainsKey(n) ? fn[n] : -1))?.FieldValue;
            // One model per distinct row number, in order of each row's first appearance in the
            // input.
            return transforms.GroupBy(c => c.RowNumber)
                                    .Select(g => ExtTransformToEtlIndividualModel(g, fod, fn)).ToList();

        }
        private EtlIndividualModel ExtTransformToEtlIndividualModel(IGrouping<int, EXTTransform> g, Func<IGrouping<int, EXTTransform>, string, string> fod, IDictionary<string, int> fn)
        {
            try
            {
                return new EtlIndividualModel
                {
                    RowId = g.Key,
                    Email = fod(g, "email_address"),
                    Login = fod(g, "login"),
                    DisplayName = fod(g, "display_name"),
                    FirstName = fod(g, "first_name"),
                    LastName = fod(g, "last_name"),
                    NamePrefix = fod(g, "name_prefix"),
                    NameSuffix = fod(g, "name_suffix"),
                    InternalId = fod(g, "associate_id"),
                    ManagerInternalId = fod(g, "manager_id"),
                    Visible = fod(g, "visible")

                };
            }
            catch (Exception e)
            {
                // Wraps any mapping failure with the row number so the bad record can be found.
                throw new AttainException($"Error parsing transform record #{g.Key} for ETL. {e.Message}",e);
            }
        }
    }
}

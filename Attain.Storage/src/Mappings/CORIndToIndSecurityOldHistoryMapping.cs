/*
 * Maps CORIndToIndSecurityOldHistory through HistoryMapping under the name
 * CORIndToInd_SecurityHistory_Old.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class CORIndToIndSecurityOldHistoryMapping
        : HistoryMapping<CORIndToIndSecurityOldHistory>, IAttainStorageMapping
    {
        
        public CORIndToIndSecurityOldHistoryMapping() : base("CORIndToInd_SecurityHistory_Old")
        { 
            
        }

        /// <summary>
        /// Adds no configuration of its own, so its columns come from the base mapping and EF Core
        /// conventions.
        /// </summary>
        protected override void OnConfigureHistory(EntityTypeBuilder<CORIndToIndSecurityOldHistory> builder)
        {
        }

    }
}

/*
 * Maps CORIndToIndSecurityOld under the name CORIndToInd_Security_Old and gives it a composite key
 * rather than passing an Id selector.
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
    public class CORIndToIndSecurityOldMapping
        : VersionableMapping<CORIndToIndSecurityOld>, IAttainStorageMapping
    {
        
        public CORIndToIndSecurityOldMapping() : base("CORIndToInd_Security_Old")
        {
            
        }

        protected override void OnConfigureVersionable(EntityTypeBuilder<CORIndToIndSecurityOld> builder)
        {
            // The key is the ordered pair of Ind1Id and Ind2Id, so each pair appears at most once,
            // while 2 with 6 and 6 with 2 are separate keys.
            builder.HasKey(e => new { e.Ind1Id, e.Ind2Id });
        }

    }
}

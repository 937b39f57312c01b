/*
 * Maps CORIndToIndAccess, passing VersionableMapping the name CORIndToInd_Access and a selector
 * for Id.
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
    public class CORIndToIndAccessMapping
        : VersionableMapping<CORIndToIndAccess>, IAttainStorageMapping
    {
        
        public CORIndToIndAccessMapping() : base("CORIndToInd_Access", x => x.Id)
        {
            
        }

        /// <summary>
        /// Adds no configuration of its own, so columns come from the base mapping and EF Core
        /// conventions.
        /// </summary>
        protected override void OnConfigureVersionable(EntityTypeBuilder<CORIndToIndAccess> builder)
        {
        }

    }
}

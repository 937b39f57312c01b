/*
 * Seeds four REFTypeToLinkType rows, each pairing a TypeId with a LinkTypeId and keyed by both
 * values together. The LinkTypeIds used, 1, 8 and 13, are the three link types that
 * REFLinkTypeSeedDataProvider marks Default.
 */
using System.Collections.Generic;

using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed.Types
{
    [Export(typeof(ISeedDataProvider))]
    public class REFTypeToLinkTypeSeedDataProvider : SeedDataProviderBase<REFTypeToLinkType>
    {
        /// <summary>
        /// The anonymous object makes the key composite, so LinkTypeId 8 can appear twice without a
        /// clash because its TypeIds differ, 2 and 3.
        /// </summary>
        public REFTypeToLinkTypeSeedDataProvider()
            : base(e => new
            {
                e.TypeId,
                e.LinkTypeId
            })
        {
        }

        public override IList<SeedItem<REFTypeToLinkType>> GetEntities()
        {
            return new List<SeedItem<REFTypeToLinkType>>()
            .New(new REFTypeToLinkType
            {
                LinkTypeId = 1,
                TypeId = 3,
            })
            .New(new REFTypeToLinkType
            {
                LinkTypeId = 8,
                TypeId = 2,
            })
            .New(new REFTypeToLinkType
            {
                LinkTypeId = 8,
                TypeId = 3,
            })
            .New(new REFTypeToLinkType
            {
                LinkTypeId = 13,
                TypeId = 2,
            });
        }
    }
}

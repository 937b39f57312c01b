/*
 * Supplies the thirteen license (role) reference rows, keyed by InternalRef and exported as an
 * ISeedDataProvider with the Licenses seeder priority. The license-to-feature provider reads these
 * rows back through the database context and finds them by the same InternalRef strings, so they
 * must be stored before that provider runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Storage.Seed
{
    /*
     * This class seeds licenses (roles).
     */
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Licenses)]
    public class REFLicenseSeedDataProvider : SeedDataProviderBase<REFLicense>
    {
        /// <summary>
        /// InternalRef is stored as text. Most values look numeric, but "none" does not, so the key
        /// cannot be treated as a number.
        /// </summary>
        public REFLicenseSeedDataProvider() : base(x => x.InternalRef) { }

        public override IList<SeedItem<REFLicense>> GetEntities()
        {
            // Returns a constant list, and all entries are Active with the same EffectiveDate.
            // Renaming any InternalRef here breaks the matching addFeatures call in the
            // license-to-feature provider, which silently skips a license it cannot find. "none"
            // has no such call and gets no feature links.
            return new List<SeedItem<REFLicense>>()
                .New(new REFLicense { InternalRef = "1", Title = "All", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "20", Title = "Owner I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "30", Title = "Viewer I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "40", Title = "Contributor I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "50", Title = "Manager I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "60", Title = "Leader I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "none", Title = "None", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "100", Title = "Site Manager I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "110", Title = "Site Administrator I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "120", Title = "Site Configurator I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "130", Title = "Site Facilitator I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "140", Title = "Help System Editor I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                .New(new REFLicense { InternalRef = "150", Title = "Help System Manager I", Active = true, EffectiveDate = new DateTime(2017, 1, 1) })
                ;
        }
    }
}

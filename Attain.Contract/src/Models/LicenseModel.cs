/*
 * Adds full feature models to a license alongside its feature ids.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class LicenseModel : LicenseItemModel
{
    public ICollection<FeatureItemModel> Features { get; set; }
}

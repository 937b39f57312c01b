/*
 * A license with its id, name, active flag and the ids of the features it includes.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class LicenseItemModel
{
    public int LicenseId { get; set; }

    public string LicenseName { get; set; }

    public bool Active { get; set; }

    public ICollection<int> FeatureIds { get; set; }
}

/*
 * A feature type with its display name and an Active flag.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class FeatureItemModel
    {
        public FeatureType FeatureType { get; set; }
        public string FeatureName { get; set; }
        public bool Active { get; set; }
    }
}

/*
 * Converts a stored quality rating into its API model by parsing the stored JSON assessment.
 */
using Newtonsoft.Json;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.E2M
{
    public static class AchQualityExtensions
    {
        public static AchQualityModel ToModel(this AchQuality achQuality)
        {
            // A null Assessment stays null. Otherwise the text is deserialized into a
            // DeliverableAnalysis, and malformed JSON would throw from Newtonsoft.
            return new AchQualityModel
            {
                Id = achQuality.Id,
                AchId = achQuality.AchId,
                Factor = achQuality.Factor,
                Rating = achQuality.Rating,
                Assessment = achQuality.Assessment != null ? JsonConvert.DeserializeObject<DeliverableAnalysis>(achQuality.Assessment) : null
            };
        }
    }
}

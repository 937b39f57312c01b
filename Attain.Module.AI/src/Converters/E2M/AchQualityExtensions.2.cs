/*
 * Maps a stored AchQuality row to an AchQualityModel, parsing the Assessment JSON text into a
 * DeliverableAnalysis; a null Assessment stays null.
 */
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Storage;
using Attain.Storage.Entities;
using Newtonsoft.Json;

namespace Attain.Module.AI.Converters.E2M;

public static class AchQualityExtensions
{
    public static AchQualityModel ToModel(this AchQuality achQuality)
    {
        // Malformed Assessment JSON makes DeserializeObject throw, which fails the whole
        // conversion.
        return new AchQualityModel
        {
            Id = achQuality.Id,
            AchId = achQuality.AchId,
            Factor = achQuality.Factor,
            Rating = achQuality.Rating,
            Assessment = achQuality.Assessment != null
                ? JsonConvert.DeserializeObject<Attain.Contract.Models.DeliverableAnalysis>(achQuality.Assessment)
                : null
        };
    }
}

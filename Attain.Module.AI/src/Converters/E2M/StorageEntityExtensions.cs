using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Converters.E2M;

/// <summary>
/// Extension methods for converting storage entities to models.
/// These methods bridge the Storage.Entities and Contract.Models layers.
/// </summary>
public static class StorageEntityExtensions
{
    #region Status (REFStatus to StaItemModel)

    /// <summary>
    /// Converts an REFStatus entity to an StaItemModel.
    /// </summary>
    public static StaItemModel ToStaItemModel(this REFStatus corSta)
    {
        if (corSta == null)
            return null;

        return new StaItemModel
        {
            Id = corSta.Id,
            InternalRef = corSta.InternalRef,
            Title = corSta.Title,
            Color = corSta.Color,
            Active = corSta.Open,
            Enabled = corSta.Active,
            ReqAgreeNote = corSta.ReqAgreeNote,
            Achieved = corSta.Achieved,
            Order = corSta.Order,
            Requires = corSta.Requires
        };
    }

    /// <summary>
    /// Converts a collection of REFStatus entities to StaItemModels.
    /// </summary>
    public static List<StaItemModel> ToStaItemModel(this IEnumerable<REFStatus> statuses)
    {
        if (statuses == null)
            return new List<StaItemModel>();

        return statuses.Select(s => s.ToStaItemModel()).ToList();
    }

    #endregion

    #region Individual (Helpers)

    /// <summary>
    /// Gets a display title for an individual, using preferred name if available.
    /// </summary>
    public static string GetIndTitle(this CORInd corInd)
    {
        if (corInd == null)
            return "Unknown";

        return corInd.PreferredName ?? $"{corInd.FirstName} {corInd.LastName}";
    }

    #endregion
}

using System.Diagnostics;
using Attain.Contract.Models;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;

namespace Attain.Core.Utility;

/// <summary>
/// Provides achievement relation functionality.
/// </summary>
public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
{
    /// <summary>
    /// Creates a new achievement as matrix item model by the given matrix title.
    /// </summary>
    /// <param name="ach">Needs an AchModel with the title of the new achievement and the forced level of the matrix header</param>
    public async Task<MatrixItemModel> CreateMatrixAchByTitleAsync(AchModel ach)
    {
        // Request
        Log.Info("Requested create a new achievement by title.");

        // Performance
        Stopwatch sw = new();
        sw.Start();

        AchModel model = GetDefault(false);
        model.Title = ach.Title;
        model.ForcedLevel = ach.ForcedLevel;

        // Create ach
        ach = await CreateAsync(model, true, true, true);

        // Return as matrix item
        MatrixItemModel matrix = new()
        {
            Id          = ach.Id,
            Title       = ach.Title,
            StatusColor = ach.Status.Color,
            Type        = ach.ItemType.Title
        };

        // Performance
        sw.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
        return matrix;
    }

    /// <summary>
    /// Update an achievement async.
    /// </summary>
    /// <param name="model">Defines the achievement to update and contains new achievement values.</param>
    /// <returns>Returns the updated achievement model.</returns>
    public async Task<AchModel> UpdateAsync(AchModel model)
    {
        return await Task.FromResult(UpdateAch(model));
    }
    
    /// <summary>
    /// Update an achievement to its model.
    /// </summary>
    /// <param name="model">Defines the achievement to update and contains new achievement values.</param>
    /// <returns>Returns the updated achievement model.</returns>
    public AchModel UpdateAch(AchModel model)
    {
        return Update(model).Item ?? throw new AttainException($"No result when updating achievement '{model.Id}'.");
    }
}

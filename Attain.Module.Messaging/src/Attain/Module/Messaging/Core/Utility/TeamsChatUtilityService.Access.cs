using Attain.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Messaging.Core.Utility;

/// <summary>
/// The access check that every public chat method of an achievement runs first.
/// </summary>
public partial class TeamsChatUtilityService
{
    /// <summary>
    /// Throws when the achievement does not exist or when the current account has no access to it.
    /// </summary>
    private void ValidateAchievementAndPermissions(int achId)
    {
        if (!Db.Set<CORAch>().Any(a => a.Id == achId))
            throw new AttainException($"Achievement #{achId} not found.");

        if (!_securityUtilityService.HasAccessToAchievement(achId))
            throw new AttainException("Insufficient permissions to access the Teams chats of the Achievement.");
    }
}

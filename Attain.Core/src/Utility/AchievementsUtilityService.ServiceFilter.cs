using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

[ServiceFilter]
public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
{
}

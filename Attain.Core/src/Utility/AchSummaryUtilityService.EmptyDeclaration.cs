using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Core.Utility;

namespace Attain.Core.Utility
{
    public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
    {
    }
}

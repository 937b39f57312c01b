using Attain.Contract;
using Attain.Core.Contract.Utility;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Attain.Core.Contract;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(ISecurityUtilityService), typeof(IUtilityService))]
    public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
    {
    }
}

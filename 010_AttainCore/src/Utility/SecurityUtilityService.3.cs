using Attain.Contract;
using Attain.Contract.Entities.Sql;
using Attain.Core.Contract.Utility;
using Microsoft.EntityFrameworkCore;
using Attain.Contract.Entities.Raptor.Views;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Attain.Core.Contract;
using Attain.Contract.Helpers;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(ISecurityUtilityService), typeof(IUtilityService))]
    public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
    {
    }
}

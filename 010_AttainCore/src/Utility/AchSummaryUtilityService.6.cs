using Attain.Storage.Reporting;
using Attain.Core.Model;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Authorization;
using Attain.Storage.Audit;
using Attain.Storage.Compliance;
using Attain.Storage.Reporting.Helpers;
using Attain.Storage.Electronic;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Security;
using Attain.Domain;
using Attain.Storage.TimeBank;
using Attain.Core.Utility;
using System.Composition;
using Attain.Core.Contract.Utility.TimeBank;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IAchSummaryUtilityService), typeof(IUtilityService))]
    public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
    {
    }
}

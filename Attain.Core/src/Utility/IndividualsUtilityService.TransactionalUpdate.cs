/*
 * Runs the create-or-update of an individual inside a transaction, committing when the returned
 * result reports success and rolling back when it does not.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Models;
using Attain.Core.Contract.Repository;
using Attain.Core.Contract.Utility;
using Attain.Core.Models;
using Attain.Storage.Models.Repository;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ai = Attain.Contract.Models;
using CM = Attain.Contract.Models;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
    public partial class IndividualsUtilityService(
        IUtilityService utilityService) :
        UtilityService(utilityService), IIndividualsUtilityService
    {
        public async Task<CM.UpdateModel<ai.IndModel>> Update(CM.IndModel model)
        {
            // The snapshot opens before CreateOrUpdate runs, so the commit or rollback below
            // closes the same transaction.
            await transaction.CreateSnapshot(TransactionType.Update, "Individual");
            CM.UpdateModel<ai.IndModel> r = await CreateOrUpdate(model);
            // Only the IsSucessful flag decides the outcome; an exception thrown by CreateOrUpdate
            // reaches neither branch.
            if (r.IsSucessful)
                await transaction.Commit();
            else
                await transaction.Rollback();

            // Returned on both paths, so callers read IsSucessful to learn whether the change was
            // kept.
            return r;
        }
    }
}

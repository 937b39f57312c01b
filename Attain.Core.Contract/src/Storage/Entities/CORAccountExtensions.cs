/*
 * Builds the account model for a stored account. It derives the individual's display titles,
 * active flag and first name, and falls back to the login when no individual is linked.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Entities
{
    public static class CORAccountExtensions
    {
        public static AccountModel ToModelSecure(this CORAccount corAcc)
        {
            // A positive IndId takes the individual's titles; if Ind is not loaded, the title is
            // null rather than the login. A missing or zero IndId uses the login.
            var indTitle = corAcc.IndId.HasValue && corAcc.IndId.Value > 0 ? corAcc.Ind?.GetIndTitle() : corAcc.Login;
            var indShortTitle = corAcc.IndId.HasValue && corAcc.IndId.Value > 0 ? corAcc.Ind?.GetIndShortTitle() : corAcc.Login;
            // True only when IndId is set and the individual's status is open; an unloaded Ind or
            // Status gives false.
            var indActive = corAcc.IndId.HasValue ? corAcc.Ind?.Status?.Open ?? false : false;
            return new AccountModel
            {
                AccId = corAcc.Id,
                AccName = corAcc.Login,
                PasswordTemporary = corAcc.PasswordTemporary,
                IndividualId = corAcc.IndId.GetValueOrDefault(),
                IndividualTitle = indTitle,
                IndividualShortTitle = indShortTitle,
                IndividualActive = indActive,
                IndividualFirstName = corAcc.Ind?.FirstName ?? corAcc.Login,
                RoleId = corAcc.RoleId,
                RemoteAccountUID = corAcc.UniqueId,
                LiveDate = corAcc.LiveDate,
                LiveDateRequiresApproval = corAcc.LiveDateRequiresApproval,
            };
        }
    }
}

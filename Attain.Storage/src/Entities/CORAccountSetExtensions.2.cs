/*
 * Looks up a single account by login, account id or individual id, eagerly loading Role and Ind.
 * Inactive accounts are skipped unless includeInactive is true. SingleOrDefault returns null on no
 * match but throws if more than one account matches.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using Attain.Contract;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Entities
{
    public static class CORAccountSetExtensions
    {
        public static CORAccount? SingleByAccName(this DbSet<CORAccount> set, string accName, bool includeInactive = false)
        {
            // A null login throws ArgumentNullException before any query runs.
            ArgumentNullException.ThrowIfNull(accName);
            return set
                .Include(x => x.Role)
                .Include(x => x.Ind)
                .SingleOrDefault(x => x.Login == accName && (includeInactive || x.Active == true));
        }

        public static CORAccount? SingleByAccId(this DbSet<CORAccount> set, int accId, bool includeInactive = false)
        {
            return set
                .Include(x => x.Role)
                .Include(x => x.Ind)
                .SingleOrDefault(x => x.Id == accId && (includeInactive || x.Active == true));
        }

        public static CORAccount? SingleByIndId(this DbSet<CORAccount> set, int indId, bool includeInactive = false)
        {
            return set
                .Include(x => x.Role)
                .Include(x => x.Ind)
                .SingleOrDefault(x => x.IndId == indId && (includeInactive || x.Active == true));
        }
    }
}

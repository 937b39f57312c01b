/*
 * Finds at most one account by login, account id or individual id, loading its role and
 * individual, and by default searches only accounts whose Active is true.
 */
using Attain.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

#pragma warning disable CS8603, CS8604
namespace Attain.Storage.Entities;

public static class CORAccountSetExtensions
{
  public static CORAccount? SingleByAccName(this DbSet<CORAccount> set, string accName, bool includeInactive = false)
  {
    ArgumentNullException.ThrowIfNull(accName, nameof(accName));

    return set
      .Include(x => x.Role)
      .Include(x => x.Ind)
      .SingleOrDefault(x => x.Login == accName && (includeInactive || (x.Active == true)));
  }

  public static CORAccount? SingleByAccId(this DbSet<CORAccount> set, int accId, bool includeInactive = false)
  {
    return set
      .Include(x => x.Role)
      .Include(x => x.Ind)
      .SingleOrDefault(x => x.Id == accId && (includeInactive || (x.Active == true)));
  }

  public static CORAccount? SingleByIndId(this DbSet<CORAccount> set, int indId, bool includeInactive = false)
  {
    return set
      .Include(x => x.Role)
      .Include(x => x.Ind)
      .SingleOrDefault(x => x.IndId == indId && (includeInactive || (x.Active == true)));
  }
}

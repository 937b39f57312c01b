/*
 * Collects the distinct password hashes from an account's history, highest version first,
 * optionally capped at a number of generations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Entities
{
    public static class CORAccountsHistoryExtensions
    {
        public static IList<PasswordHashHistory> GetPasswordHashes(this IEnumerable<CORAccountHistory> accHistories, int accId, int maxGenerations = 0)
        {
            // Within each group of equal hashes, the first row in input order supplies the date
            // and version, so input order decides where that hash sorts.
            var hashes = accHistories.GroupBy(a => a.Password)
                .Select(ga => ga.FirstOrDefault())
                .Select(a => new PasswordHashHistory(){ Password = a.Password, ModifiedAt = a.ModifiedAt, Version = a.Version})
                .OrderByDescending(a => a.Version);

            // A value of 0 or less returns every distinct hash; 3 returns the three with the
            // highest versions.
            if (maxGenerations >= 1)
            {
                return hashes.Take(maxGenerations).ToList();
            }

            return hashes.ToList();
        }
    }
}

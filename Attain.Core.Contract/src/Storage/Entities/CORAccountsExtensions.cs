/*
 * Maps accounts to lightweight models: an individual entry carrying a status colour and active
 * flag, and a basic account summary.
 */
using System.Collections.Generic;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Entities
{
    public static class CORAccountsExtensions
    {
        /// <summary>
        /// Ind and its Status must be loaded, because both are dereferenced without null checks.
        /// </summary>
        public static IndWithInfoModel ToItemWithColor(this CORAccount acc) {
            var ind = new IndWithInfoModel {
                Id = acc.Ind.Id,
                Title = acc.Ind.GetIndTitle(),
                LastName = acc.Ind.LastName,
                Color = GetIndividualColor(acc),
                Active = acc.Ind.Status.Open
            };

            return ind;
        }

       private static string GetIndividualColor(CORAccount account)
       {
           // An inactive account whose individual's status is open is shown orange; otherwise the
           // status's own colour is used.
           if (account.Ind.Status.Open && !account.Active)
               return "orange";

           return account.Ind.Status.Color;
       }

       /// <summary>
       /// IndividualId is 0 when no individual is linked.
       /// </summary>
       public static AccountBasicModel ToModelBasic(this CORAccount acc)
       => new AccountBasicModel
       {
            AccId = acc.Id,
            AccName = acc.Login,
            IndividualId = acc.IndId.GetValueOrDefault()
       };
    }
}

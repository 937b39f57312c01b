/*
 * Projects individual rows into item, light and full view models, plus title strings. Each
 * projection looks at the first linked account, copies its id, active flag and EtlIssue (the full
 * model also copies login details), and turns the status color "orange" when the individual's
 * status is active but that account is inactive. The full model also queries the database for this
 * individual's parent links and turns each parent into a colored entry through ToItemWithColor,
 * which applies the same orange rule using the status's Open flag.
 */
using Attain.Contract.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Attain.Storage.Entities
{
    public static class CORIndExtensions
    {
        public static IndItemModel ToItemModel(this CORInd corInd, bool withManagers = false)
        {
            var model = new IndItemModel
            {
                Id = corInd.Id,
                Title = corInd.GetIndTitle(),
                FirstName = corInd.FirstName,
                LastName = corInd.LastName,
                Status = corInd.Status?.ToItemModel(),
                ItemType = corInd.ItemType.ToItemModel(),
                Type = "ind"
            };
            // if Status:Active but Account:Inactive => Status:Color:Orange
            var acc = corInd.Accounts?.FirstOrDefault();
            // Only the first account in Accounts is considered; a null or empty collection leaves
            // LinkedAccount and EtlIssue unset.
            if (acc != null)
            {
                model.LinkedAccount = new AccountModel
                {
                    AccId = acc.Id,
                    Active = acc.Active
                };
                model.EtlIssue = acc.EtlIssue;
            }
            // acc?.Active == false evaluates to false when there is no account, so individuals
            // without an account keep their status color.
            if(model.Status != null &&  model.Status.Active && acc?.Active == false)
            {
                model.Status.Color = "orange";
            }
            return model;
        }

        /// <summary>
        /// Returns Preferred Name or First Name + Last Name for an individual
        /// </summary>
        public static string GetIndTitle(this CORInd corInd)
        {
            // Null concatenates as empty text, so FirstName "Ann" with no LastName yields "Ann ".
            // An empty but non-null PreferredName is returned as is.
            return (corInd.PreferredName ?? (corInd.FirstName + " " + corInd.LastName));
        }

        /// <summary>
        /// Returns Preferred Name or First Name for an individual
        /// </summary>
        public static string GetIndShortTitle(this CORInd corInd)
        {
            return (corInd.PreferredName ?? corInd.FirstName ?? "");
        }

        /// <summary>
        /// Has the same shape as ToItemModel but uses the light status and type conversions and
        /// passes db to the type conversion. It also sets PreferredName to the computed title and
        /// falls back to an empty TypItemModel when ItemType is null.
        /// </summary>
        public static IndItemModel ToItemModelLight(this CORInd corInd, Storage.AttainDbContext db)
        {
            var model = new IndItemModel
            {
                Id = corInd.Id,
                Title = corInd.GetIndTitle(),
                PreferredName = corInd.GetIndTitle(),
                FirstName = corInd.FirstName,
                LastName = corInd.LastName,
                Status = corInd.Status?.ToItemModelLight(),
                ItemType = corInd.ItemType?.ToItemModelLight(db) ?? new TypItemModel(),
                Type = "ind"
            };
            // if Status:Active but Account:Inactive => Status:Color:Orange
            var acc = corInd.Accounts?.FirstOrDefault();
            if (acc != null)
            {
                model.LinkedAccount = new AccountModel
                {
                    AccId = acc.Id,
                    Active = acc.Active
                };
                model.EtlIssue = acc.EtlIssue;
            }
            if(model.Status != null &&  model.Status.Active && acc?.Active == false)
            {
                model.Status.Color = "orange";
            }
            return model;

        }

        public static IndModel ToModel(this CORInd corInd, AttainDbContext db)
        {
            // Loads the link rows where this individual is the child, eagerly including each
            // parent with its Status and Accounts, because ToItemWithColor reads both. This runs a
            // database query on every call.
            var inds = db.Set<CORIndToInd>().Where(x => x.ChildId == corInd.Id).Include(x => x.Parent).Include(x => x.Parent.Status).Include(x => x.Parent.Accounts).ToList();
            var model = new IndModel
            {
                Id = corInd.Id,
                Title = corInd.GetIndTitle(),
                ShortTitle = corInd.GetIndShortTitle(),
                FirstName = corInd.FirstName,
                MiddleName = corInd.MiddleName,
                LastName = corInd.LastName,
                PreferredName = corInd.PreferredName,
                Prefix = corInd.Prefix,
                Suffix = corInd.Suffix,
                Status = corInd.Status?.ToItemModel(),
                ItemType = corInd.ItemType?.ToItemModel(),
                Type = "ind",
                PrimaryInds = inds.OrderBy(x=> x.Parent.LastName).Select(x => ToItemWithColor(x.Parent)).ToList(),
            };
            // Accounts is dereferenced here without ?., so the individual must arrive with its
            // accounts collection loaded.
            var acc = corInd.Accounts.FirstOrDefault();
            if (acc != null)
            {
                model.LinkedAccount = new AccountModel
                {
                    AccId = acc.Id,
                    Active = acc.Active,
                    PasswordTemporary = acc.PasswordTemporary,
                    AccName = acc.Login,
                    IgnoreEtl = acc.IgnoreEtl,
                    ManualLockTime = acc.ManualLockTime,
                };
                model.EtlIssue = acc.EtlIssue;
            }
            if(model.Status != null && model.Status.Active && acc?.Active == false)
            {
                model.Status.Color = "orange";
            }
            return model;

        }

        /// <summary>
        /// Applies the same rule as GetIndTitle; the overload for history snapshots lets past names
        /// render the same way.
        /// </summary>
        public static string ToIndTitle(this CORInd corInd)
        {
            return (corInd.PreferredName ?? (corInd.FirstName + " " + corInd.LastName));
        }

        public static string ToIndTitle(this CORIndHistory corInd)
        {
            return (corInd.PreferredName ?? (corInd.FirstName + " " + corInd.LastName));
        }

        /// <summary>
        /// Status must be non-null, because both Active and the color read it; Active mirrors
        /// Status.Open.
        /// </summary>
        public static IndWithInfoModel ToItemWithColor(this CORInd ind)
        {
            var itemWithColor = new IndWithInfoModel()
            {
                Id = ind.Id,
                Title = ind.GetIndTitle(),
                LastName = ind.LastName,
                Color = GetIndividualColor(ind),
                Active = ind.Status.Open,
            };

            return itemWithColor;
        }

        private static string GetIndividualColor(CORInd ind)
        {
            var acc = ind.Accounts?.FirstOrDefault();
            // Orange replaces the status color when the status is open but the first account is
            // inactive; with no account, the status color is used.
            if(acc != null && ind.Status.Open && !acc.Active)
            {
                return "orange";
            }
            return ind.Status.Color;
        }


    }
}

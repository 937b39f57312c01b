/*
 * Maps stored individual records into list, light and detail view models. Every variant takes the
 * first linked account, if any, and recolours an active status orange when that account is
 * inactive. Display titles come from GetIndTitle. The detail mapping also queries the context for
 * the individuals that own this one and for its departments, so it runs two database queries per
 * call.
 */
using Attain.Contract.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Attain.Storage.Entities
{
    public static class CORIndExtensions
    {

        /// <summary>
        /// Status and Accounts may be null. With no account, LinkedAccount and EtlIssue keep their
        /// defaults.
        /// </summary>
        public static IndItemModel ToItemModel(this CORInd corInd, bool withManagers = false)
        {
            var model = new IndItemModel()
            {
                Id = corInd.Id,
                Title = corInd.GetIndTitle(),
                FirstName = corInd.FirstName,
                LastName = corInd.LastName,
                Status = corInd.Status?.ToItemModel(),
                ItemType = corInd.ItemType.ToItemModel(),
                Type = "ind"
            };

            // Only the first account in the collection is considered.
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
            // acc?.Active == false is false when there is no account, so an individual without an
            // account is never recoloured.
            if (model.Status != null && model.Status.Active && acc?.Active == false)
                model.Status.Color = "orange";

            return model;
        }


        /// <summary>
        /// Returns PreferredName whenever it is non-null, even when it is empty; otherwise it
        /// returns "First Last". Null parts concatenate as empty, e.g. null and "Smith" give "
        /// Smith".
        /// </summary>
        public static string GetIndTitle(this CORInd corInd)
        {
            return corInd.PreferredName ?? corInd.FirstName + " " + corInd.LastName;
        }

        /// <summary>
        /// Falls back from PreferredName to FirstName and then to an empty string, so it never
        /// returns null.
        /// </summary>
        public static string GetIndShortTitle(this CORInd corInd)
        {
            return corInd.PreferredName ?? corInd.FirstName ?? "";
        }

        /// <summary>
        /// Like ToItemModel, but it uses the light status and type mappers, copies the computed
        /// title into PreferredName, and substitutes an empty TypItemModel when ItemType is null.
        /// </summary>
        public static IndItemModel ToItemModelLight(this CORInd corInd, AttainDbContext db)
        {
            var model = new IndItemModel()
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
            if (model.Status != null && model.Status.Active && acc?.Active == false)
                model.Status.Color = "orange";

            return model;
        }

        public static IndModel ToModel(this CORInd corInd, AttainDbContext db)
        {
            // Loads the links in which this individual is the child and eagerly includes each
            // parent's status and accounts, because ToItemWithColor reads both.
            var ownerOf = db.Set<CORIndToInd>()
                .Where(x => x.ChildId == corInd.Id)
                .Include(x => x.Parent)
                .Include(x => x.Parent.Status)
                .Include(x => x.Parent.Accounts)
                .ToList();

            // PrimaryInds lists the parents of those links sorted by last name, each coloured
            // through ToItemWithColor.
            var model = new IndModel()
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
                PrimaryInds = ownerOf
                        .OrderBy(x => x.Parent.LastName)
                        .Select(x => x.Parent.ToItemWithColor())
                        .ToList(),
            };

            // Joins this individual's department links to department rows without change tracking.
            // Distinct collapses several links to the same department before the rows are sorted
            // by title.
            var departments = db.Set<CORIndToDepartment>()
                .AsNoTracking()
                .Where(l => l.IndId == corInd.Id)
                    .Join(
                        db.Set<CORDepartment>().AsNoTracking(),
                        l => l.DepartmentId,
                        d => d.Id,
                        (l, d) => new
                        {
                            d.Id,
                            d.Title,
                            d.Active
                        })
                    .Distinct()
                    .OrderBy(d => d.Title)
                    .ToList();

            model.DepartmentIds = departments.Select(d => d.Id).ToList();
            // Departments becomes a comma-separated title list, e.g. "Finance, Sales", or null
            // when there are none.
            model.Departments = departments.Count > 0 ? string.Join(", ", departments.Select(d => d.Title)) : null;
            // Department is the alphabetically first department. With none, a placeholder with Id
            // 0, title "(none)" and Active true is used, so Department is never null.
            model.Department = departments.Count > 0
                ? new DepItemModel
                {
                    Id = departments[0].Id,
                    Title = departments[0].Title ?? string.Empty,
                    Active = departments[0].Active
                }
                : new DepItemModel
                {
                    Id = 0,
                    Title = "(none)",
                    Active = true
                };

            var acc = corInd.Accounts?.FirstOrDefault();

            if (acc != null)
            {
                // The detail account model also carries the login, the temporary-password flag,
                // IgnoreEtl and ManualLockTime.
                model.LinkedAccount = new AccountModel
                {
                    AccId = acc.Id,
                    Active = acc.Active,
                    PasswordTemporary = acc.PasswordTemporary,
                    AccName = acc.Login,
                    IgnoreEtl = acc.IgnoreEtl,
                    ManualLockTime = acc.ManualLockTime
                };
                model.EtlIssue = acc.EtlIssue;
            }
            if (model.Status != null && model.Status.Active && acc?.Active == false)
                model.Status.Color = "orange";

            return model;
        }

        public static string ToIndTitle(this CORInd corInd)
        {
            return corInd.PreferredName ?? corInd.FirstName + " " + corInd.LastName;
        }

        /// <summary>
        /// Applies the same title rule to a history row.
        /// </summary>
        public static string ToIndTitle(this CORIndHistory corInd)
        {
            return corInd.PreferredName ?? corInd.FirstName + " " + corInd.LastName;
        }

        /// <summary>
        /// Requires ind.Status to be loaded, because Status.Open is read here and in
        /// GetIndividualColor without a null check.
        /// </summary>
        public static IndWithInfoModel ToItemWithColor(this CORInd ind)
        {
            var result = new IndWithInfoModel();
            result.Id = ind.Id;
            result.Title = ind.GetIndTitle();
            result.LastName = ind.LastName;
            result.Color = GetIndividualColor(ind);
            result.Active = ind.Status.Open;
            return result;
        }

        /// <summary>
        /// Returns "orange" when the status is open but the first account is inactive, and
        /// otherwise the status's own colour. This checks Status.Open, whereas the other mappers
        /// check the mapped status's Active.
        /// </summary>
        private static string GetIndividualColor(CORInd ind)
        {
            var acc = ind.Accounts?.FirstOrDefault();
            if (acc != null)
            {
                if (ind.Status.Open && acc.Active == false)
                    return "orange";
            }

            return ind.Status.Color;
        }
    }
}

/*
 * Turns a flat SQL individual-row DTO into an item model or an offline cache model, each carrying
 * a manager list. ToItemModel and ToCacheIndModel build their status and type parts the same way
 * and get managers from ToPrimaryInds or ListIndItemDtoManagers. Those two build the same list:
 * the manager of record from the row's own columns, then, if the row reports more than one
 * manager, other manager links read through the supplied database context. ToCacheIndModel first
 * compares the row's modification time with the caller's time, so unchanged rows skip the manager
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Contract.Dtos
{
    public static class SqlIndItemDtoExtensions
    {
        /// <summary>
        /// The manager of record, if its title is present, always comes first; any further managers
        /// follow in query order.
        /// </summary>
        public static List<IndWithInfoModel> ToPrimaryInds(this SqlIndItemDto dtoInd, AttainDbContext db)
        {
            var primaryInds = new List<IndWithInfoModel>();

            // ------- Manager of record -------
            if (dtoInd.ManagerTitle != null)
            {
                // The row carries only the manager's id and title, so a null ManagerId becomes 0
                // and Color and LastName stay empty.
                primaryInds.Add(new IndWithInfoModel
                {
                    Id = dtoInd.ManagerId ?? 0,
                    Title = dtoInd.ManagerTitle,
                    Color = "",
                    LastName = ""
                });
            }
            // The query excludes ManagerId, so the manager of record is not listed a second time.
            if (dtoInd.ManagerCount > 1)
            {
                // Links are matched on this individual as child with a role mask equal to Manager.
                // Results are sorted by status id, then last name, preferred name and first name.
                // Color is orange when the parent's status is open but its first account is
                // inactive, otherwise the status color. ToList runs the query at once.
                var inds = db.Set<CORIndToInd>().Where(x => x.ChildId == dtoInd.Id && x.ParentId != dtoInd.ManagerId && x.Role.Mask == Role.Manager)
                    .Include(x => x.Parent).Include(x => x.Parent.Status).Include(x => x.Parent.Accounts)
                    .OrderBy(x => x.Parent.Status.Id).ThenBy(x => x.Parent.LastName).ThenBy(x => x.Parent.PreferredName).ThenBy(x => x.Parent.FirstName)
                    .Select(i2i => i2i.Parent)
                    .Select(ind => new IndWithInfoModel
                    {
                        Id = ind.Id,
                        Title = ind.FirstName + " " + ind.LastName,
                        Color = ind.Status.Open && ind.Accounts.FirstOrDefault().Active == false ? "orange" : ind.Status.Color,
                        LastName = ind.LastName,
                        Active = ind.Status.Open
                    }).ToList();
                primaryInds.AddRange(inds);
            }

            return primaryInds;
        }

        /// <summary>
        /// Item type and Type are fixed to "ind"; the status color follows the same orange rule as
        /// the manager entries.
        /// </summary>
        public static IndItemModel ToItemModel(this SqlIndItemDto dtoInd, AttainDbContext db)
        {
            var primaryInds = dtoInd.ToPrimaryInds(db);
            // LinkedAccount has no new, so the initializer sets Active and AccId on the instance
            // IndItemModel already holds, which must therefore be non-null.
            return new IndItemModel
            {
                Id = dtoInd.Id,
                Title = dtoInd.Title,
                Status = new StaItemModel
                {
                    Id = dtoInd.StatusId,
                    Color = dtoInd.StatusOpen == true && dtoInd.AccountActive == false ? "orange" : dtoInd.StatusColor,
                    Title = dtoInd.StatusTitle,
                    Active = dtoInd.StatusOpen
                },
                ItemType = new TypItemModel { Id = dtoInd.TypeId, Title = dtoInd.TypeTitle, Type = "ind" },
                Type = "ind",
                PrimaryInds = primaryInds,
                LinkedAccount = { Active = dtoInd?.AccountActive ?? false, AccId = dtoInd?.AccountId ?? 0 }
            };
        }

        public static CacheIndModel ToCacheIndModel(this SqlIndItemDto dtoInd, AttainDbContext db, DateTime? modifyTime = null)
        {
            List<IndWithInfoModel> primaryInds;

            // If data hasn't changed
            if (modifyTime != null && dtoInd.ModifiedAt <= modifyTime)
            {
                return new CacheIndModel
                {
                    Id = dtoInd.Id,
                    ChangeType = Contract.Sync.OfflineChangeType.None,
                    IsStorable = true
                };
            }

            // Reached only for new or changed rows, so the database query for extra managers is
            // skipped for unchanged ones.
            primaryInds = dtoInd.ListIndItemDtoManagers(db);

            // ChangeType is Create when no time was given and Update otherwise.
            return new CacheIndModel
            {
                Id = dtoInd.Id,
                Title = dtoInd.Title,
                Status = new StaItemModel
                {
                    Id = dtoInd.StatusId,
                    Color = dtoInd.StatusOpen == true && dtoInd.AccountActive == false ? "orange" : dtoInd.StatusColor,
                    Title = dtoInd.StatusTitle,
                    Active = dtoInd.StatusOpen
                },
                ItemType = new TypItemModel { Id = dtoInd.TypeId, Title = dtoInd.TypeTitle, Type = "ind" },
                PrimaryInds = primaryInds,
                Active = dtoInd.StatusOpen,
                LinkedAccountId = dtoInd.AccountId,
                LinkedAccountActive = dtoInd.AccountActive ?? false,

                ChangeType = modifyTime == null ? Contract.Sync.OfflineChangeType.Create : Contract.Sync.OfflineChangeType.Update,
                IsStorable = true
            };
        }

        /// <summary>
        /// Builds the same list in the same order as ToPrimaryInds and is the version
        /// ToCacheIndModel uses.
        /// </summary>
        public static List<IndWithInfoModel> ListIndItemDtoManagers(this SqlIndItemDto dtoInd, AttainDbContext db)
        {
            var primaryInds = new List<IndWithInfoModel>();

            // ------- Manager of record -------
            if (dtoInd.ManagerTitle != null)
            {
                primaryInds.Add(new IndWithInfoModel
                {
                    Id = dtoInd.ManagerId ?? 0,
                    Title = dtoInd.ManagerTitle,
                    Color = "",
                    LastName = ""
                });
            }
            if (dtoInd.ManagerCount > 1)
            {
                var inds = db.Set<CORIndToInd>().Where(x => x.ChildId == dtoInd.Id && x.ParentId != dtoInd.ManagerId && x.Role.Mask == Role.Manager)
                    .Include(x => x.Parent).Include(x => x.Parent.Status).Include(x => x.Parent.Accounts)
                    .OrderBy(x => x.Parent.Status.Id).ThenBy(x => x.Parent.LastName).ThenBy(x => x.Parent.PreferredName).ThenBy(x => x.Parent.FirstName)
                    .Select(i2i => i2i.Parent)
                    .Select(ind => new IndWithInfoModel
                    {
                        Id = ind.Id,
                        Title = ind.FirstName + " " + ind.LastName,
                        Color = ind.Status.Open && ind.Accounts.FirstOrDefault().Active == false ? "orange" : ind.Status.Color,
                        LastName = ind.LastName,
                        Active = ind.Status.Open
                    }).ToList();
                primaryInds.AddRange(inds);
            }

            return primaryInds;
        }
    }
}

/*
 * Maps achievement entities (CORAch) onto item and detail models. ToItemModel and ToModel each
 * query the primary-role owners through GetAchOwners. ToModel also derives agreement permissions
 * for the calling account from link tables, builds the image string, adds notification counts and
 * loads the first linked organisation, costing several queries per achievement. ToItemModelLight2
 * takes the linked individuals and a Permission set from the caller instead of querying, and
 * shares ToModel's notification arithmetic.
 */
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Enums;
using Microsoft.EntityFrameworkCore;
using Attain.Contract.Models;
using System;

namespace Attain.Storage.Entities;

public static class CORAchExtensions
{
    /// <summary>
    /// FirstTime is true only when the achievement was never agreed and has an agree count of zero;
    /// Pending is simply not agreed. Owners arrive sorted by status, then by names, and are
    /// re-sorted here by last name. OrderBy is stable, so equal last names keep their status order.
    /// </summary>
    public static AchItemModel ToItemModel(this CORAch corAch, AttainDbContext db, bool getDeliverables = false)
    {
        var owners = GetAchOwners(corAch, db);

        var model = new AchItemModel
        {
            Id = corAch.Id,
            Title = corAch.Title,

            StartDate = corAch.StartDate,
            EndDate = corAch.EndDate,
            NextDate = corAch.NextDate,

            Status = corAch.Status?.ToItemModel(),
            ItemType = corAch.ItemType?.ToItemModel(null) ?? new TypItemModel(),

            Description = corAch.Description,
            Type = "ach",
            AchType = "out",

            Agreement = new AgreementInfoModel
            {
                HideApproval = corAch.HideApproval,
                FirstTime = !corAch.Agree && corAch.AgreeCount == 0,
                Pending = !corAch.Agree,
                ChangesCount = corAch.PendingAgreeCount,
                Approve = corAch.Approve,
            },
            Complete = corAch.Complete,
            Priority = corAch.Priority,
            PrimaryInds = owners.OrderBy(x => x.LastName).Select(x => x.ToItemWithColorModel()).ToList(),
            ForcedLevel = corAch.Level,

            
            ReviewStatus = corAch.ReviewStatus != null ? corAch.ReviewStatus.ToItemModel() : null,
            Confirm = corAch.Confirm,
            SuggestionCount = corAch.SuggestionCount,
        }; 

        // Deliverables cost one extra query through the link table with the deliverable included,
        // then are sorted newest first in memory by the link row's CreatedAt.
        if (getDeliverables)
        {
            var adList = db.Set<CORAchToAchDeliverable>()
                .Where(x => x.AchId == corAch.Id)
                .Include(x => x.Deliverable);

            model.Deliverables = adList.ToList().OrderByDescending(x => x.CreatedAt).Select(x => x.Deliverable.ToItemModel(false)).ToList();
        }

        return model;
    }

    /// <summary>
    /// With acc null or IndividualId 0, all four permission flags stay false, so CanAgree and
    /// CanSee both come out false.
    /// </summary>
    public static AchModel ToModel(this CORAch corAch, AttainDbContext db, AccountContextModel acc = null, int notificationsCount = 0)
    {
        var owners = GetAchOwners(corAch, db);

        bool canAgree = false;
        bool hasPermissionSee = false;
        bool hasPermissionData = false;
        bool hasPermissionDataMulti = false;

        if (acc != null && acc.IndividualId > 0)
        {
            var ownersIds = owners.Select(x => x.Id).ToList();
            // This is true when the individual is the child in no CORIndToInd row, that is, when
            // it has no parent individual.
            canAgree = db.Set<CORIndToInd>().Where(x => x.ChildId == acc.IndividualId).Count() == 0;
            hasPermissionSee = db.Set<CORAchToInd>().Where(x => x.IndId == acc.IndividualId && x.AchId == corAch.Id && x.Role.Mask == Role.Owner).Count() > 0;
            // This is true when an inheritance row runs from the individual to any primary owner
            // with Direction.Below.
            hasPermissionData = db.Set<CORIndToIndInheritance>().Where(x => x.Ind1Id == acc.IndividualId && ownersIds.Contains(x.Ind2Id) && x.Direction == Direction.Below).Count() > 0;
            hasPermissionDataMulti = acc.IsAdmin;
        }

        string imageString = null;
        // The string is MimeType + ";base64," + data, e.g. "image/png;base64,..." with no data:
        // prefix. When Image is not loaded, it comes out as just ";base64,".
        if (corAch.ImageId != null)
        {
            // Get base64
            var base64 = Convert.ToBase64String(corAch.Image?.Image ?? Array.Empty<byte>());
            imageString = corAch.Image?.MimeType + ";base64," + base64;
        }

        // Admins can always agree; otherwise the individual needs the Below link to an owner and
        // must either not be an Owner here or have no parent. For example, a non-admin above an
        // owner who is also an Owner here and has a parent gets CanAgree false and CanSee true.
        var model = new AchModel
        {
            Id = corAch.Id,
            Title = corAch.Title,

            StartDate = corAch.StartDate,
            EndDate = corAch.EndDate,
            NextDate = corAch.NextDate,

            Status = corAch.Status?.ToItemModel(),
            ItemType = corAch.ItemType?.ToItemModel(null) ?? new TypItemModel(),

            Description = corAch.Description,
            Type = "ach",
            AchType = "out",

            Agreement = new AgreementInfoModel
            {
                HideApproval = corAch.HideApproval,
                FirstTime = !corAch.Agree && corAch.AgreeCount == 0,
                Pending = !corAch.Agree,
                ChangesCount = corAch.PendingAgreeCount,
                Approve = corAch.Approve,
                CanAgree = hasPermissionDataMulti || (hasPermissionData && (!hasPermissionSee || canAgree)),
                CanSee = hasPermissionSee && !canAgree
            },
            Complete = corAch.Complete,
            Priority = corAch.Priority,
            // Filter only Primary INDs
            PrimaryInds = owners.Select(x => x.ToItemWithColorModel()).ToList(),
            ForcedLevel = corAch.Level,
            Image = imageString,
            ImageMetadata = corAch.Image?.MimeType,

            ReviewStatus = corAch.ReviewStatus != null ? corAch.ReviewStatus.ToItemModel() : null,
            Confirm = corAch.Confirm,
            SuggestionCount = corAch.SuggestionCount,
            NotificationCount = notificationsCount,
            Version = corAch.Version
        };

        // This is gated on the account Id, not IndividualId. The passed count gets 1 for a visible
        // pending agreement the user can agree, 1 when overdue, and 1 per overdue open indicator,
        // so 2 passed + 1 + 1 + 3 indicators gives 7. SuggestionCount is replaced by the number of
        // active suggestion links.
        if (acc != null && acc.Id > 0)
        {
            // A missing status counts as open for isOverdue, while indicators are counted only
            // when Status.Open is true. Both compare against today's UTC date, and indicator
            // statuses must be loaded.
            DateTime today = DateTime.UtcNow.Date;
            // Calculate dates notifications
            bool isOverdue = corAch.Status?.Open != false && corAch.EndDate != null && corAch.EndDate.Value < DateTime.UtcNow.Date;
            int overdueIndicators = corAch.Status?.Open == true && corAch.AchToIndicator?.Count > 0 ? corAch.AchToIndicator.Where(x => x.Indicator.Status.Open && x.Indicator.DueDate < today).Count() : 0;

            var activeSuggestions = corAch.AchToSuggestion?.Where(x => x.Suggestion.Active).Count() ?? 0;

            model.NotificationCount += (model.Agreement.HideApproval == false && model.Agreement.Pending == true && model.Agreement.CanAgree == true ? 1 : 0 ) + (isOverdue ? 1 : 0) + overdueIndicators;
            model.SuggestionCount = activeSuggestions;
        }

        // Only the first linked organisation is used, read without tracking; with no ordering, the
        // database decides which row comes first. Status and ItemType are included for
        // Org.ToModel.
        var linkedOrg = db.Set<CORAchToOrg>()
            .Include(x => x.Org)
                .ThenInclude(o => o.Status)
            .Include(x => x.Org)
                .ThenInclude(o=> o.ItemType)
            .Where(x => x.AchId == corAch.Id)
            .AsNoTracking()
            .FirstOrDefault();

        if(linkedOrg?.Org != null)
        {
            model.OrgId = linkedOrg.OrgId;
            model.Org = linkedOrg.Org.ToModel();
        }

        return model;
    }

    /// <summary>
    /// Only primary-role links are taken, ordered by status id, then last, preferred and first
    /// name. ToList runs the query first, so ToItemModelLight(db) maps in memory.
    /// </summary>
    public static IList<IndItemModel> GetAchOwners(this CORAch corAch, AttainDbContext db)
    {
        return db.Set<CORAchToInd>()
            .Where(x => x.AchId == corAch.Id && x.Role.Primary == true)
            .Include(x => x.Ind).Include(x => x.Ind.Accounts).Include(x => x.Ind.Status).Include(x => x.Ind.ItemType).Include(x => x.Ind.ItemType.Subject)
            .OrderBy(x => x.Ind.Status.Id).ThenBy(x => x.Ind.LastName).ThenBy(x => x.Ind.PreferredName).ThenBy(x => x.Ind.FirstName)
            .ToList().Select(x => x.Ind.ToItemModelLight(db)).ToList();
    }

    /// <summary>
    /// Nothing is queried for owners: linkedInds (null gives an empty list) and permissions come
    /// from the caller. CanAgree is the Approve flag and Security comes from GetAchSecurity, while
    /// Description is sent only with includeDescription.
    /// </summary>
    public static AchItemModel ToItemModelLight2(this CORAch corAch, AttainDbContext db, IEnumerable<CORInd> linkedInds, Permission permissions = Permission.None, int accIndId = 0, bool accHasParent = true, bool includeDescription = false, int accId = 0, int notificationsCount = 0)
    {
        var model = new AchItemModel
        {
            Id = corAch.Id,
            Title = corAch.Title,

            StartDate = corAch.StartDate,
            EndDate = corAch.EndDate,
            NextDate = corAch.NextDate,

            Status = corAch.Status?.ToItemModelLight(),
            ItemType = corAch.ItemType?.ToItemModelLight(db),

            Description = includeDescription ? corAch.Description : null,
            Type = "ach",
            AchType = "out",

            Complete = corAch.Complete,
            Priority = corAch.Priority,
            ForcedLevel = corAch.Level,
            Security = GetAchSecurity(permissions),
            PrimaryInds = linkedInds == null ? new List<IndWithInfoModel>() : linkedInds.OrderBy(x => x.LastName).Select(o => o.ToItemWithColor()).ToList(),

            ReviewStatus = corAch.ReviewStatus != null ? corAch.ReviewStatus.ToItemModel() : null,
            Confirm = corAch.Confirm,
            SuggestionCount = corAch.SuggestionCount,
            NotificationCount = notificationsCount,
        };

        model.Agreement = new AgreementInfoModel
        {
            HideApproval = corAch.HideApproval,
            FirstTime = !corAch.Agree && corAch.AgreeCount == 0,
            Pending = !corAch.Agree,
            CanAgree = permissions.HasFlag(Permission.Approve),
            ChangesCount = corAch.PendingAgreeCount,
            Approve = corAch.Approve,
        };

        if (accId > 0)
        {
            DateTime today = DateTime.UtcNow.Date;
            // Calculate dates notifications
            bool isOverdue = corAch.Status?.Open != false && corAch.EndDate != null && corAch.EndDate.Value < DateTime.UtcNow.Date;
            int overdueIndicators = corAch.Status?.Open == true && corAch.AchToIndicator?.Count > 0 ? corAch.AchToIndicator.Where(x => x.Indicator.Status.Open && x.Indicator.DueDate < today).Count() : 0;

            // AchToSuggestion must be loaded here, since it is read without a null check.
            var activeSuggestions = corAch.AchToSuggestion.Where(x => x.Suggestion.Active).Count();

            model.NotificationCount += (model.Agreement.HideApproval == false && model.Agreement.Pending == true && model.Agreement.CanAgree == true ? 1 : 0) + (isOverdue ? 1 : 0) + overdueIndicators;
            model.SuggestionCount = activeSuggestions;
        }

        return model;
    }

    /// <summary>
    /// LinkDown allows linking other achievements up to this one, and LinkUp allows linking this
    /// one up to others. For example, LinkUp alone sets only CanLinkThisAchUpToOtherAch.
    /// </summary>
    public static SecuritySettingsModel GetAchSecurity(Permission permissions)
    {
        return new()
        {
            CanLinkOtherAchUpToThisAch = permissions.HasFlag(Permission.LinkDown),
            CanLinkThisAchUpToOtherAch = permissions.HasFlag(Permission.LinkUp),
        };
    }
}

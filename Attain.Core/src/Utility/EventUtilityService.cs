/*
 * Records application events as SYSEvent rows that hold a JSON payload, a timestamp and who
 * triggered them. Each public method builds its own payload and looks up an active REFEventType by
 * a fixed InternalRef string. When the type is found, it adds the row, saves at once and returns
 * the new Id; otherwise it returns null. The generic RegisterUpdateEvent and RegisterCreateEvent
 * pick a private handler by the exact runtime type of T. The Async variants call the synchronous
 * methods and wrap the result in Task.FromResult, so the database work still runs synchronously on
 * the caller's thread.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IEventUtilityService), typeof(IUtilityService))]
public class EventUtilityService : UtilityService, IEventUtilityService
{
    #region construct
    /// <summary>
    /// The class declares no fields of its own; Db, Log and AccountContext used below are inherited
    /// members reached through the base constructor.
    /// </summary>
    public EventUtilityService(CoreDependencies coreDependencies) : base(coreDependencies)
    {
    }
    #endregion

    #region utility methods
    #region update/create events

    /// <summary>
    /// Like the other one-line Async wrappers, this one finishes all database work before
    /// Task.FromResult is created, so awaiting it gives no extra concurrency.
    /// </summary>
    [LogBefore("register update event.")]
    public async Task<int?> RegisterUpdateEventAsync<T>(UpdateModel<T> updateModel) where T : class
    { return await Task.FromResult(RegisterUpdateEvent(updateModel)); }

    [LogBefore("register create event.")]
    public async Task<int?> RegisterCreateEventAsync<T>(CreateModel<T> itemModel) where T : class
    { return await Task.FromResult(RegisterCreateEvent(itemModel)); }

    /// <summary>
    /// Looks up the recipient by account id through the synchronous overload; if no account
    /// matches, that path ends in an ArgumentNullException.
    /// </summary>
    [LogBefore("register achievement summary generated event for account id '#{accId}'.")]
    public async Task<int?> AchSummaryGeneratedAsync(int accId, string content, string? sendTo = null)
    { return await Task.FromResult(AchSummaryGenerated(accId, content, sendTo)); }

    [LogBefore("register achievement summary generated event for account name '{recipientAcc.AccName}'.")]
    public async Task<int?> AchSummaryGeneratedAsync(AccountBasicModel recipientAcc, string content, string? sendTo = null)
    { return await Task.FromResult(AchSummaryGenerated(recipientAcc, content, sendTo)); }

    [LogBefore("register users provisioned for extract id '#{extractId}'.")]
    public async Task<int?> UsersProvisionedAsync(int extractId)
    { return await Task.FromResult(UsersProvisioned(extractId)); }

    /// <summary>
    /// Unlike the other Async methods, this one does its own work rather than delegating to a
    /// synchronous twin, and it logs a warning when the event type is missing.
    /// </summary>
    [LogBefore("register the weekly email run report ({report.Generated} generated of {report.AccountsFound}).")]
    public async Task<int?> AchSummaryReportAsync(AchSummaryReportModel report)
    {
        // A null report throws before the database is touched.
        ArgumentNullException.ThrowIfNull(report, nameof(report));

        // The report is wrapped as the Item of a CreateModel, so every other CreateModel property
        // is serialized with its default value.
        string eventData = JsonConvert.SerializeObject(new CreateModel<AchSummaryReportModel> { Item = report });

        // Only an active row with this InternalRef qualifies; a missing or inactive row sends
        // control to the warning branch.
        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "ach-summary-report" && x.Active);
        if (eventType != null)
        {

            // Attribution example: for a proxy context whose NonProxyAccount.Id is 12 and
            // IndividualId is 40, TriggeredBy is 12 and ProxyId is 40; without a context both are
            // null.
            AccountContextModel? ctx = AccountContext.Service.Get();

            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx != null ? (ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id) : default(int?),
                ProxyId = ctx != null && ctx.IsProxy ? ctx.IndividualId : default(int?)
            });
            // Id is read only after SaveChanges, so any store-generated key has already been
            // filled in.
            Db.SaveChanges();
            return await Task.FromResult(sysEvent.Entity.Id);
        }
        else
        {
            // No row is written and no exception is raised; the caller gets null.
            Log.Warning($"Event type 'ach-summary-report' is missing or inactive; the weekly email run report was not registered.");
            return await Task.FromResult(default(int?));
        }
    }

    [LogBefore("register users provisioned for extract id '#{extractId}'.")]
    public async Task<int?> SupportTicketCreatedAsync(int supportTicketId)
    { return await Task.FromResult(SupportTicketCreated(supportTicketId)); }

    [LogBefore("register password reset requested event for account #{reset.AccId} and email '{reset.Email}'.")]
    public async Task<int?> PasswordResetRequestedAsync(AccountPasswordResetModel reset)
    { return await Task.FromResult(PasswordResetRequested(reset)); }

    [LogBefore("register password changed event for account #{reset.AccId} and email '{reset.Email}'.")]
    public async Task<int?> PasswordChangeCompleteAsync(AccountPasswordResetModel reset)
    { return await Task.FromResult(PasswordChangeComplete(reset)); }

    /// <summary>
    /// Matching is on the exact type, so subclasses and any other T fall through to null with
    /// nothing written. Each `as` cast succeeds because T has just been shown equal to the target
    /// type.
    /// </summary>
    [LogBefore("register update {typeof(T)} event")]
    public int? RegisterUpdateEvent<T>(UpdateModel<T> updateModel) where T : class
    {
        if (typeof(T) == typeof(AchItemModel))
            return AchItemUpdateEvent(updateModel as UpdateModel<AchItemModel>);

        if (typeof(T) == typeof(NoteItemModel))
            return NoteItemUpdateEvent(updateModel as UpdateModel<NoteItemModel>);

        if (typeof(T) == typeof(HubObjectItemModel))
            return ItgsUpdateEvent(updateModel as UpdateModel<HubObjectItemModel>);

        return default(int?);
    }

    /// <summary>
    /// NoteItemModel is the only type with a create handler; every other T returns null.
    /// </summary>
    [LogBefore("register create {typeof(T)} event.")]
    public int? RegisterCreateEvent<T>(CreateModel<T> itemModel) where T : class
    {
        if (typeof(T) == typeof(NoteItemModel))
            return NoteItemCreateEvent(itemModel as CreateModel<NoteItemModel>);

        return default(int?);
    }

    [LogBefore("register achievement summary generated event for account id '#{accId}'.")]
    public int? AchSummaryGenerated(int accId, string content, string? sendTo = null)
    {
        // If no account has this id, recipient is null and the overload below throws
        // ArgumentNullException.
        AccountBasicModel? recipient = Db.Set<CORAccount>().SingleByAccId(accId)?.ToModelBasic();
        return AchSummaryGenerated(recipient, content, sendTo);
    }

    [LogBefore("register achievement summary generated event for account name '{recipientAcc.AccName}'.")]
    public int? AchSummaryGenerated(AccountBasicModel recipientAcc, string content, string? sendTo = null)
    {
        ArgumentNullException.ThrowIfNull(recipientAcc, nameof(recipientAcc));

        AccountContextModel? ctx = AccountContext.Service.Get();

        // When this setting is false, senderLine stays null and the payload carries no sender.
        bool sendingAsManager = Db.Set<REFSetting>().GetSetting<bool>(x => x.SendSummaryEmailAsManager);

        string? senderLine = null;

        // Populate sender info from active manager link if setting enabled
        if (sendingAsManager)
        {
            // Takes the first link whose child is the recipient's individual and whose RoleId is
            // 5. No ordering is applied, so if several links match, the database decides which one
            // is used.
            CORIndToInd? managerLink = Db.Set<CORIndToInd>().FirstOrDefault(x => x.ChildId == recipientAcc.IndividualId && x.RoleId == 5);

            if (managerLink != null)
            {
                CORAccount? managerAccount = Db.Set<CORAccount>().FirstOrDefault(x => x.IndId == managerLink.ParentId);

                // A missing or inactive manager account leaves senderLine null. Otherwise it reads
                // like "Title <login>", and if Ind is null the title part is empty.
                if (managerAccount != null && managerAccount.Active)
                    senderLine = $"{managerAccount.Ind?.GetIndTitle()} <{managerAccount.Login}>";
            }
        }

        // THEN build the payload
        string eventData = JsonConvert.SerializeObject(new CreateModel<AchSummaryGeneratedModel>
        {
            IndId = recipientAcc.IndividualId,
            Item = new AchSummaryGeneratedModel
            {
                Sender = senderLine,
                OverrideRecipientEmail = sendTo,
                Content = content
            }
        });

        // A missing or inactive type returns null here without logging, unlike the report method.
        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "ach-summary-generated" && x.Active);
        if (eventType != null)
        {
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx != null ? (ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id) : default(int?),
                ProxyId = ctx != null && ctx.IsProxy ? ctx.IndividualId : default(int?)
            });
            Db.SaveChanges();

            return sysEvent.Entity.Id;
        }
        return null;
    }

    [LogBefore("register users provisioned for extract id '#{extractId}'.")]
    public int? UsersProvisioned(int extractId)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        // The payload is an anonymous object, so the JSON has only an Item holding the extract id.
        string eventData = JsonConvert.SerializeObject(new { Item = new IdModel { Id = extractId } });

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "users-provisioned" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx != null ? (ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id) : default(int?),
                ProxyId = ctx != null && ctx.IsProxy ? ctx.IndividualId : default(int?)
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }

    [LogBefore("register support ticket created event for support ticket id '#{supportTicketId}'.")]
    public int? SupportTicketCreated(int supportTicketId)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        // Account is included so its Login can be read for ReplyTo. An unknown ticket id leaves
        // support null before that read.
        CORSupport? support = Db.Set<CORSupport>()
            .Include(x => x.Account)
            .Where(x => x.Id == supportTicketId)
            .FirstOrDefault();

        string eventData = JsonConvert.SerializeObject(new
        {
            Item = new SupportTicketCreatedModel
            {
                Id = supportTicketId,
                ReplyTo = support.Account.Login
            }
        });

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "support-ticket-created" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            // ctx is dereferenced without a null check here, so this method requires an account
            // context.
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id,
                ProxyId = !ctx.IsProxy ? default(int?) : ctx.IndividualId
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }

    [LogBefore("register password reset requested event for account #{reset.AccId} and email '{reset.Email}'.")]
    public int? PasswordResetRequested(AccountPasswordResetModel reset)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        // The whole reset model is serialized as Item, so every public property of it, Email
        // included, ends up in EventData.
        string eventData = JsonConvert.SerializeObject(new { Item = reset });

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "password-reset-requested" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            // With no account context, TriggeredBy is set to 0 rather than null and ProxyId is
            // null.
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx == null ? 0 : (ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id),
                ProxyId = ctx?.IsProxy == true ? ctx.IndividualId : default(int?)
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }

    [LogBefore("register password changed event for account #{reset.AccId} and email '{reset.Email}'.")]
    public int? PasswordChangeComplete(AccountPasswordResetModel reset)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        string eventData = JsonConvert.SerializeObject(new { Item = reset });

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "password-reset-confirmation" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            // Attribution works as in PasswordResetRequested: 0 without a context, otherwise the
            // non-proxy account id.
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx == null ? 0 : (ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id),
                ProxyId = ctx?.IsProxy == true ? ctx.IndividualId : default(int?)
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }

    #endregion
    #endregion

    #region private methods
    #region update event

    /// <summary>
    /// The payload carries only the item's Id and its Changes, not the full item. updateModel and
    /// ctx must both be non-null, because both are dereferenced without checks.
    /// </summary>
    private int? AchItemUpdateEvent(UpdateModel<AchItemModel>? updateModel)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        // event data
        string eventData = JsonConvert.SerializeObject(new
        {
            Item = new IdModel { Id = updateModel.Item.Id },
            Changes = updateModel.Changes
        });

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "ach-updated" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id,
                ProxyId = !ctx.IsProxy ? default(int?) : ctx.IndividualId
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }

    private int? ItgsUpdateEvent(UpdateModel<HubObjectItemModel>? updateModel)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        // event data
        string eventData = JsonConvert.SerializeObject(updateModel);

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "integrated-systems-synchronized" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            // As in the password methods, a missing context gives TriggeredBy 0 instead of null.
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx == null ? 0 : (ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id),
                ProxyId = ctx != null && ctx.IsProxy ? ctx.IndividualId : default(int?)
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }

    /// <summary>
    /// Requires a non-null item, an account context and a value in AchId.
    /// </summary>
    private int? NoteItemCreateEvent(CreateModel<NoteItemModel>? item)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        // event data
        string eventData = JsonConvert.SerializeObject(new
        {
            Item = new IdModel { Id = item.Item.Id },
            AchId = item.AchId.Value
        });

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "note-added" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id,
                ProxyId = !ctx.IsProxy ? default(int?) : ctx.IndividualId
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }

    /// <summary>
    /// The payload combines the note Id, its Changes and the AchId. ctx must be non-null.
    /// </summary>
    private int? NoteItemUpdateEvent(UpdateModel<NoteItemModel>? item)
    {
        AccountContextModel? ctx = AccountContext.Service.Get();

        // event data
        string eventData = JsonConvert.SerializeObject(new
        {
            Item = new IdModel { Id = item.Item.Id },
            Changes = item.Changes,
            AchId = item.AchId
        });

        REFEventType? eventType = Db.Set<REFEventType>()
            .FirstOrDefault(x => x.InternalRef == "note-updated" && x.Active);
        int? newEventId = default(int?);
        if (eventType != null)
        {
            var sysEvent = Db.Set<SYSEvent>().Add(new SYSEvent
            {
                EventTypeId = eventType.Id,
                EventData = eventData,
                TriggeredAt = DateTime.UtcNow,
                TriggeredBy = ctx.IsProxy ? ctx.NonProxyAccount?.Id : ctx.Id,
                ProxyId = !ctx.IsProxy ? default(int?) : ctx.IndividualId
            });
            Db.SaveChanges();

            newEventId = sysEvent.Entity.Id;
        }
        return newEventId;
    }
    #endregion
    #endregion
}

/*
 * Registers domain events by forwarding each request to Utility.Events and returning its nullable
 * integer. AchSummaryService passes that integer on to Utility.Rules.CheckEventAsync as the new
 * event's id. The events cover generic create and update models, achievement summaries and their
 * weekly run report, user provisioning for an extract, support tickets, and password reset and
 * change. No method here alters its arguments or touches Db.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Storage.Entities;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
  /// <summary>
  /// Service providing functionality for receiving and handling the core instances events.
  /// </summary>
  [ServiceFilter, ServiceExport(typeof(IEventService), typeof(ICoreService), DependencyScope.Scoped)]
  public class EventService : CoreService, IEventService
  {
    public EventService(CoreDependencies coreDependencies) : base(coreDependencies)
    { }

    /// <inheritdoc/>
    [LogBefore("register update event.")]
    public async Task<int?> RegisterUpdateEventAsync<T>(UpdateModel<T> updateModel) where T : class
    {
      // The class constraint on T is carried through to the utility's matching generic method.
      return await Utility.Events.RegisterUpdateEventAsync<T>(updateModel);
    }
    /// <inheritdoc/>
    [LogBefore("register create event.")]
    public async Task<int?> RegisterCreateEventAsync<T>(CreateModel<T> itemModel) where T : class
    {
      return await Utility.Events.RegisterCreateEventAsync<T>(itemModel);
    }
    /// <inheritdoc/>
    [LogBefore("register achievement summary generated event for account id '#{accId}'.")]
    public async Task<int?> AchSummaryGeneratedAsync(int accId, string content, string? sendTo = null)
    {
      // This overload is keyed by account id, while the next one takes an AccountBasicModel; both
      // forward content and the optional sendTo unchanged.
      return await Utility.Events.AchSummaryGeneratedAsync(accId, content, sendTo);
    }
    /// <inheritdoc/>
    [LogBefore("register achievement summary generated event for account name '{recipientAcc.AccName}'.")]
    public async Task<int?> AchSummaryGeneratedAsync(AccountBasicModel recipientAcc, string content, string? sendTo = null)
    {
      return await Utility.Events.AchSummaryGeneratedAsync(recipientAcc, content, sendTo);
    }
    /// <inheritdoc/>
    [LogBefore("register users provisioned for extract id '#{extractId}'.")]
    public async Task<int?> UsersProvisionedAsync(int extractId)
    {
      return await Utility.Events.UsersProvisionedAsync(extractId);
    }
    /// <inheritdoc/>
    [LogBefore("register the weekly email run report ({report.Generated} generated of {report.AccountsFound}).")]
    public async Task<int?> AchSummaryReportAsync(AchSummaryReportModel report)
    {
      // The report's Generated and AccountsFound counts appear in the log template, and the model
      // itself is forwarded as is.
      return await Utility.Events.AchSummaryReportAsync(report);
    }
    /// <inheritdoc/>
    [LogBefore("register users provisioned for extract id '#{extractId}'.")]
    public async Task<int?> SupportTicketCreatedAsync(int supportTicketId)
    {
      return await Utility.Events.SupportTicketCreatedAsync(supportTicketId);
    }
    /// <inheritdoc/>
    [LogBefore("register password reset requested event for account #{reset.AccId} and email '{reset.Email}'.")]
    public async Task<int?> PasswordResetRequestedAsync(AccountPasswordResetModel reset)
    {
      // The reset request and the completed change take the same AccountPasswordResetModel and
      // differ only in the utility method they call.
      return await Utility.Events.PasswordResetRequestedAsync(reset);
    }
    /// <inheritdoc/>
    [LogBefore("register password changed event for account #{reset.AccId} and email '{reset.Email}'.")]
    public async Task<int?> PasswordChangeCompleteAsync(AccountPasswordResetModel reset)
    {
      return await Utility.Events.PasswordChangeCompleteAsync(reset);
    }
  }
}

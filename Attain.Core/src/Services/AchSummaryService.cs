/*
 * Serves the weekly achievement summary email. HTML generation and the list of accounts for the
 * weekly run are handed to Utility.AchSummary on a thread-pool thread through Task.Run.
 * SendAchSummaryAsync handles one individual: it finds the linked account, generates the HTML,
 * registers an event and then runs the rules check on that event.
 */
using System.Linq;
using System.Threading.Tasks;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Services;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using Hangfire;
using Attain.Contract.Enums;
using System.Collections.Generic;

namespace Attain.Core.Services
{
  /// <summary>
  /// Service providing functionality for sending Achievement Summary email.
  /// </summary>
  [ServiceFilter, ServiceExport(typeof(IAchSummaryService), typeof(ICoreService), DependencyScope.Scoped)]
  public class AchSummaryService : CoreService, IAchSummaryService
  {
    public AchSummaryService(CoreDependencies coreDependencies) : base(coreDependencies) { }

    #region Public methods
    /// <inheritdoc/>
    [LogBefore("generate ach summary HTML for account ID={acc.AccId}")]
    public async Task<string> GenerateAchSummaryHtmlAsync(AccountBasicModel acc)
    {
      return await Task.Run(() => Utility.AchSummary.GenerateAchSummaryHtml(acc));
    }

    /// <inheritdoc/>
    [LogBefore("get accounts for weekly emails")]
    public async Task<ICollection<AccountBasicModel>> GetAccountsForWeeklyEmailsAsync()
    {
      return await Task.Run(() => Utility.AchSummary.GetAccountsForWeeklyEmails());
    }

    /// <inheritdoc/>
    [LogBefore("send weekly email for individual ${indId} (optionally redirected to {sendTo})")]
    public async Task SendAchSummaryAsync(int indId, string? sendTo = null)
    {
      // Reads the account linked to the individual without change tracking; if several accounts
      // share the IndId, only the first one is used.
      var acc = Db.Set<CORAccount>().AsNoTracking()
        .FirstOrDefault(x => x.IndId == indId);
      // A missing account is only logged as a warning, and the method then returns normally
      // without raising an event.
      if (acc == null)
      {
        Log.Warning($"Cannot generate ach summary for individual ID={indId}: no linked account found.");
      }
      else
      {
        var content = Utility.AchSummary.GenerateAchSummaryHtml(indId);
        // The event is keyed by the account Id rather than the individual Id, and sendTo travels
        // with it when given. The nullable event id that comes back goes straight to the rules
        // check, so the rules run against the event just registered.
        int? evtId = await Utility.Events.AchSummaryGeneratedAsync(acc.Id, content, sendTo);
        await Utility.Rules.CheckEventAsync(evtId);
      }
    }
    #endregion
  }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Cron;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Core.Logging.Alerts;
using Attain.Module.Scim.Storage;
using Attain.Module.Scim.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NCrontab;

namespace Attain.Module.Scim.Core;

/// <summary>
/// <para>The SCIM provisioning service.</para>
/// </summary>
[Export(typeof(IScimProvisioningService))]
public class ScimProvisioningService : IScimProvisioningService
{
  private const long NotificationIdentifierCreationStarting = 1000;
  private const long NotificationIdentifierDeletionStarting = 1001;
  private const long NotificationIdentifierQueryFilterCount = 1002;
  private const long NotificationIdentifierRetrievalStarting = 1004;
  private const long NotificationIdentifierUpdateStarting = 1005;
  private const long NotificationIdentifierCreationEnding = 1006;
  private const long NotificationIdentifierDeletionEnding = 1007;
  private const long NotificationIdentifierRetrievalEnding = 1008;
  private const long NotificationIdentifierUpdateEnding = 1009;

  private readonly Lazy<ScimDbContext> _lazyDb;
  private readonly ILog _log;
  private readonly ExportFactory<IUtilityServices> _utilityServices;
  private readonly AttainSettings _attainSettings;
  private readonly IJobScheduler _jobs;

  /// <summary>
  /// <para>Creates a new instance of this type.</para>
  /// </summary>
  /// <param name="lazyDb">The lazy database context.</param>
  /// <param name="log">The diagnostics service.</param>
  /// <param name="utilityServices">The export factory of utility services.</param>
  /// <param name="attainSettings">The configured portal settings.</param>
  /// <param name="jobs">The job scheduler.</param>
  public ScimProvisioningService(Lazy<ScimDbContext> lazyDb, ILog log, ExportFactory<IUtilityServices> utilityServices, AttainSettings attainSettings, IJobScheduler jobs)
  {
    _lazyDb = lazyDb;
    _log = log;
    _utilityServices = utilityServices;
    _attainSettings = attainSettings;
    _jobs = jobs;
  }

  private ScimDbContext Db
  {
    get { return _lazyDb.Value; }
  }

  /// <summary>
  /// <para>Retrieves a list of users in the specified type.</para>
  /// </summary>
  /// <param name="filter">Filter to use for the query.</param>
  /// <param name="startIndex">One-based index of the first result to return.</param>
  /// <param name="count">Number of results to return.</param>
  /// <param name="correlationIdentifier">An arbitrary value that uniquely identifies the request.</param>
  /// <returns>The list of users and their total count.</returns>
  /// <exception cref="ScimException">Thrown with details if a validation error or errors occur.</exception>
  /// <exception cref="InvalidOperationException">Thrown if an unrecoverable error is detected.</exception>
  public async Task<(IReadOnlyList<EXTScimUser> scimUsers, int totalResults)> QueryAsync(string? filter, int startIndex, int count, string correlationIdentifier)
  {
    Inform(correlationIdentifier, NotificationIdentifierQueryFilterCount, $"Filter parameters: {filter ?? "(none)"}, startIndex: {startIndex}, count: {count}");

    IQueryable<EXTScimUser> query = Db.Set<EXTScimUser>().AsNoTracking();

    if (!string.IsNullOrWhiteSpace(filter))
    {
      (string Attribute, string Value) parsed = ScimUserMapper.ParseFilter(filter);
      switch (parsed.Attribute.ToLowerInvariant())
      {
        case "username":
          query = query.Where(su => su.UserName == parsed.Value);
          break;
        case "externalid":
          query = query.Where(su => su.ExternalIdentifier == parsed.Value);
          break;
        case "id":
          query = query.Where(su => su.Identifier == parsed.Value);
          break;
        default:
          throw new ScimException(HttpStatusCode.BadRequest, $"The supported query attributes are 'userName', 'externalId' and 'id'. The actual attribute in the query is '{parsed.Attribute}'.", "invalidFilter");
      }
    }

    int totalCount = await query.CountAsync();

    List<EXTScimUser> users = count <= 0
      ? new List<EXTScimUser>()
      : await query.OrderBy(su => su.Id).Skip(Math.Max(startIndex, 1) - 1).Take(count).ToListAsync();

    return (users, totalCount);
  }

  /// <summary>
  /// <para>Creates a specific account.</para>
  /// </summary>
  /// <param name="resource">The account representation.</param>
  /// <param name="correlationIdentifier">An arbitrary value that uniquely identifies the request.</param>
  /// <returns>Created account.</returns>
  /// <remarks>
  /// <para>If an account already exists with the user name, it will be updated instead of creating a duplicate.</para>
  /// </remarks>
  /// <exception cref="ScimException">Thrown with details if a validation error or errors occur.</exception>
  public async Task<EXTScimUser> CreateAsync(JObject resource, string correlationIdentifier)
  {
    ArgumentNullException.ThrowIfNull(resource, nameof(resource));

    EXTScimUser scimUserParameters = ScimUserMapper.ApplyResource(new EXTScimUser(), resource);
    if (string.IsNullOrWhiteSpace(scimUserParameters.ExternalIdentifier))
      throw new ScimException(HttpStatusCode.BadRequest, "Invalid resource. The externalId attribute is required.", "invalidValue");
    if (string.IsNullOrWhiteSpace(scimUserParameters.UserName))
      throw new ScimException(HttpStatusCode.BadRequest, "Invalid resource. The userName attribute is required.", "invalidValue");

    string userName = scimUserParameters.UserName;
    string externalIdentifier = scimUserParameters.ExternalIdentifier;

    Stopwatch sw = Stopwatch.StartNew();
    Inform(correlationIdentifier, NotificationIdentifierCreationStarting, $"Started processing a request to create an entry with user name: '{userName}'.");

    var scimRequest = await AddRequestAsync("POST /scim/Users", resource);
    string uri = scimRequest.Uri;
    int validationErrors = 0;
    int recordErrors = 0;
    EXTScimUser? createdUser = null;
    try
    {
      if (externalIdentifier.Contains(' '))
        throw new InvalidOperationException("The External Identifier of the Enterprise User contains illegal characters.");

      (EXTScimUser? ExistingUser, string? ExistingIdentifier) = await FindExistingUserAsync(userName);

      if (ExistingUser != null)
      {
        string warning = ExistingIdentifier == null
          ? $"Will not create user {userName} with ExternalIdentifier: {externalIdentifier}, because account already exists."
          : $"Will update instead of creating user {userName} with ExternalIdentifier: {externalIdentifier}, because account already exists.";
        await ExtLogAsync("create-warn", warning, scimRequest.Id, 1, new { resource, Identifier = new { Identifier = ExistingUser.Identifier, ResourceUri = EXTScimUser.Schema } });

        ScimUserMapper.ApplyResource(ExistingUser, resource, ExistingIdentifier ?? ExistingUser.Identifier);
        await Db.SaveChangesAsync();

        createdUser = ExistingUser;
      }
      else
      {
        string userNameLower = userName.ToLower();
        CORAccount? localAccount = await Db.Set<CORAccount>().AsNoTracking().FirstOrDefaultAsync(x => x.Login.ToLower() == userNameLower);

        createdUser = ScimUserMapper.ApplyResource(new EXTScimUser(), resource);

        if (string.IsNullOrEmpty(createdUser.Identifier))
          createdUser.Identifier = localAccount?.UniqueId.ToString("D") ?? Guid.NewGuid().ToString("D");
        else if (!string.Equals(localAccount?.UniqueId.ToString("D"), createdUser.Identifier, StringComparison.OrdinalIgnoreCase))
          await ExtLogAsync("create-warn", $"Detected create user request {userName} with ExternalIdentifier: {externalIdentifier}, because account already exists.", scimRequest.Id, 1, new { resource, Identifier = new { Identifier = createdUser.Identifier, ResourceUri = EXTScimUser.Schema } });

        Db.Set<EXTScimUser>().Add(createdUser);
        await Db.SaveChangesAsync();

        uri += "/" + createdUser.Identifier;
        await ExtLogAsync("create-info", $"Created user {ScimUserMapper.Describe(createdUser)} with Identifier: {createdUser.Identifier}, ExternalIdentifier: {externalIdentifier}.", scimRequest.Id, 1, new { resource, Identifier = new { Identifier = createdUser.Identifier, ResourceUri = EXTScimUser.Schema } });
      }

      Inform(correlationIdentifier, NotificationIdentifierCreationEnding, $"Finished processing a request to create an entry with user name: '{userName}', UID: {createdUser.Identifier}.");
    }
    catch (Exception ex)
    {
      recordErrors = 1;
      string errorText = ex.GetBaseException().Message;
      await LogFailureAsync("create-error", errorText, scimRequest.Id, new { resource, Identifier = (object?)null }, correlationIdentifier);
      throw new InvalidOperationException($"Error creating user {externalIdentifier}: {errorText}", ex);
    }
    finally
    {
      sw.Stop();
      await CompleteRequestAsync(scimRequest, uri, validationErrors, recordErrors, sw.ElapsedMilliseconds);
    }

    return createdUser;
  }

  /// <summary>
  /// <para>Retrieves a specific account.</para>
  /// </summary>
  /// <param name="identifier">The account ID.</param>
  /// <param name="correlationIdentifier">An arbitrary value that uniquely identifies the request.</param>
  /// <returns>A specific account.</returns>
  /// <exception cref="ScimException">Thrown with details if a validation error or errors occur.</exception>
  /// <exception cref="InvalidOperationException">Thrown if an unrecoverable error is detected.</exception>
  public async Task<EXTScimUser?> RetrieveAsync(string identifier, string correlationIdentifier)
  {
    if (string.IsNullOrWhiteSpace(identifier))
      throw new ScimException(HttpStatusCode.BadRequest, "Invalid resource parameter Identifier.", "invalidValue");

    Inform(correlationIdentifier, NotificationIdentifierRetrievalStarting, $"Started processing a request to retrieve {EXTScimUser.Schema} entry with identifier: {identifier}.");

    try
    {
      EXTScimUser? record = await Db.Set<EXTScimUser>().AsNoTracking().FirstOrDefaultAsync(su => su.Identifier == identifier);
      Inform(correlationIdentifier, NotificationIdentifierRetrievalEnding, $"Finished processing a request to retrieve {EXTScimUser.Schema} entry with identifier: {identifier}.");
      return record;
    }
    catch (Exception ex)
    {
      QueueScimAlertEmail($"Correlation: {correlationIdentifier}\r\nMessage: {ex.GetBaseException().Message}");
      throw new InvalidOperationException($"Error retrieving user {identifier}: {ex.GetBaseException().Message}", ex);
    }
  }

  /// <summary>
  /// <para>Modifies a subset of account properties.</para>
  /// </summary>
  /// <param name="identifier">The account ID to update.</param>
  /// <param name="patchRequest">The collection of attributes to update in the account.</param>
  /// <param name="correlationIdentifier">An arbitrary value that uniquely identifies the request.</param>
  /// <returns>An instance of the updated account.</returns>
  /// <exception cref="ScimException">Thrown with details if a validation error or errors occur, or if the designated resource could not be found.</exception>
  /// <exception cref="InvalidOperationException">Thrown if an unrecoverable error is detected.</exception>
  public async Task<EXTScimUser> UpdateAsync(string identifier, JObject patchRequest, string correlationIdentifier)
  {
    ArgumentNullException.ThrowIfNull(patchRequest, nameof(patchRequest));

    if (string.IsNullOrWhiteSpace(identifier))
      throw new ScimException(HttpStatusCode.BadRequest, $"Invalid patch property ResourceIdentifier.Identifier.", "invalidValue");

    Inform(correlationIdentifier, NotificationIdentifierUpdateStarting, $"Started processing a request to patch {EXTScimUser.Schema} entry with identifier: {identifier}.");

    Stopwatch sw = Stopwatch.StartNew();
    var patch = new { ResourceIdentifier = new { Identifier = identifier, ResourceUri = EXTScimUser.Schema }, Patch = patchRequest };
    EXTScimRequest scimRequest = await AddRequestAsync($"PATCH /scim/Users/{identifier}", patch);
    int validationErrors = 0;
    int recordErrors = 0;

    try
    {
      EXTScimUser scimUser = await Db.Set<EXTScimUser>().FirstOrDefaultAsync(x => x.Identifier == identifier)
        ?? throw new ScimException(HttpStatusCode.NotFound, $"Requested account with identifier {identifier} not found.");

      if (ScimUserMapper.ApplyPatch(scimUser, patchRequest))
      {
        await Db.SaveChangesAsync();
        await ExtLogAsync("update-info", $"Updated user {ScimUserMapper.Describe(scimUser)} with Identifier: {identifier}, ExternalIdentifier: {scimUser.ExternalIdentifier ?? "(none)"}.", scimRequest.Id, 1, patch);
      }
      else
      {
        await ExtLogAsync("update-warn", $"Did not find any field to update the user {ScimUserMapper.Describe(scimUser)} with Identifier: {identifier}, ExternalIdentifier: {scimUser.ExternalIdentifier ?? "(none)"}.", scimRequest.Id, 1, patch);
      }

      Inform(correlationIdentifier, NotificationIdentifierUpdateEnding, $"Finished processing a request to patch {EXTScimUser.Schema} entry with identifier: {identifier}.");
      return scimUser;
    }
    catch (ScimException ex)
    {
      recordErrors = 1;
      await LogFailureAsync("update-error", ex.Message, scimRequest.Id, patch, correlationIdentifier);
      throw;
    }
    catch (Exception ex)
    {
      recordErrors = 1;
      string errorText = ex.GetBaseException().Message;
      await LogFailureAsync("update-error", errorText, scimRequest.Id, patch, correlationIdentifier);
      throw new InvalidOperationException($"Error updating user {identifier}: {errorText}", ex);
    }
    finally
    {
      sw.Stop();
      await CompleteRequestAsync(scimRequest, scimRequest.Uri, validationErrors, recordErrors, sw.ElapsedMilliseconds);
    }
  }

  /// <summary>
  /// <para>Deletes a specific account.</para>
  /// </summary>
  /// <param name="identifier">The account ID to delete.</param>
  /// <param name="correlationIdentifier">An arbitrary value that uniquely identifies the request.</param>
  /// <remarks>
  /// <para>The delete is a no-op when the designated account cannot be found.</para>
  /// </remarks>
  /// <exception cref="ScimException">Thrown with details if a validation error or errors occur.</exception>
  /// <exception cref="InvalidOperationException">Thrown if an unrecoverable error is detected.</exception>
  public async Task DeleteAsync(string identifier, string correlationIdentifier)
  {
    if (string.IsNullOrWhiteSpace(identifier))
      throw new ScimException(HttpStatusCode.BadRequest, "Invalid resource.", "invalidValue");

    Stopwatch sw = Stopwatch.StartNew();
    Inform(correlationIdentifier, NotificationIdentifierDeletionStarting, $"Started processing a request to delete {EXTScimUser.Schema} entry with identifier: {identifier}.");
    var resourceIdentifier = new { Identifier = identifier, ResourceUri = EXTScimUser.Schema };

    EXTScimRequest scimRequest = await AddRequestAsync($"DELETE /scim/Users/{identifier}", resourceIdentifier);
    int recordErrors = 0;
    try
    {
      EXTScimUser? scimUser = await Db.Set<EXTScimUser>().FirstOrDefaultAsync(x => x.Identifier == identifier);
      if (scimUser is null)
      {
        await ExtLogAsync("deactivate-warn", $"Will not delete user with Identifier that does not exist: {identifier}.", scimRequest.Id, 1, new { IsDeleteAction = true, resourceIdentifier });
      }
      else
      {
        Db.Set<EXTScimUser>().Remove(scimUser);
        await Db.SaveChangesAsync();
        await ExtLogAsync("deactivate-info", $"Deleted user {scimUser.UserName} with Identifier: {identifier}.", scimRequest.Id, 1, new { IsDeleteAction = true, resourceIdentifier });
      }

      Inform(correlationIdentifier, NotificationIdentifierDeletionEnding, $"Finished processing a request to delete {EXTScimUser.Schema} entry with identifier: {identifier}.");
    }
    catch (Exception ex)
    {
      recordErrors = 1;
      string errorText = ex.GetBaseException().Message;
      await LogFailureAsync("deactivate-error", errorText, scimRequest.Id, new { IsDeleteAction = true, resourceIdentifier }, correlationIdentifier);
      throw new InvalidOperationException($"Error deactivating user {identifier}: {errorText}", ex);
    }
    finally
    {
      sw.Stop();
      await CompleteRequestAsync(scimRequest, scimRequest.Uri, 0, recordErrors, sw.ElapsedMilliseconds);
    }
  }

  /// <summary>
  /// <para>Indicates that a critical exception has ocurred. An email alert will be sent to administrators.</para>
  /// </summary>
  /// <param name="alertDescription">A description of the error.</param>
  /// <remarks>
  /// <para>This method is public to allow it to run as a background job.</para>
  /// </remarks>
  public void SendScimAlertEmail(string alertDescription)
  {
    using IDisposable alertScope = AlertScope.Enter();

    _log.Info("Requested sending SCIM Provisioning alert email.");

    string alertEmail = Db.Set<REFSetting>().GetScimSetting<string>(x => x.ScimModuleReportEmail);

    // retrieve the email template from the database
    REFTemplate? template = Db.Set<REFTemplate>().AsNoTracking().FirstOrDefault(x => x.InternalRef == "Scim-Provisioning-Alert");
    if (template == null)
      throw new System.IO.InvalidDataException("Unable to find template 'Scim-Provisioning-Alert' in the storage table");

    // retrieve site name
    string? siteName = Db.Set<COROrg>().AsNoTracking().FirstOrDefault()?.Title ?? "(unknown site)";

    // describe the auto-user-admin schedule and its next occurrence
    (string scheduleHtml, string nextRun) = DescribeAutoUserAdminSchedule();

    string subject = template.Header.Replace("{SiteName}", siteName);
    string body = template.Content.Replace("{SiteName}", siteName)
      .Replace("{SiteID}", _attainSettings.SiteGuid.ToString())
      .Replace("{AlertDescription}", System.Net.WebUtility.HtmlEncode(alertDescription).Replace("\r\n", "<br />"))
      .Replace("{EtlSchedule}", scheduleHtml)
      .Replace("{EtlDelta}", nextRun)
      .Replace("{Year}", $"{DateTime.UtcNow.Year}");

    _utilityServices.Value.Notifications.SendMail(alertEmail, null, subject, body, true, false);
  }

  /// <summary>
  /// <para>Finds the existing SCIM user matching the requested user name.</para>
  /// </summary>
  /// <param name="userName">The requested user name.</param>
  /// <returns>The existing user (if found) and, for a user name prefixed by a GUID, the identifier derived from that GUID.</returns>
  private async Task<(EXTScimUser? ExistingUser, string? ExistingIdentifier)> FindExistingUserAsync(string userName)
  {
    string userNameLower = userName.ToLower();

    List<EXTScimUser> candidates = await Db.Set<EXTScimUser>().Where(x => x.UserName.ToLower().EndsWith(userNameLower)).ToListAsync();

    EXTScimUser? exactMatch = candidates.FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase));
    if (exactMatch != null)
      return (exactMatch, null);

    foreach (EXTScimUser candidate in candidates)
    {
      if (candidate.UserName.Length > 34 && Guid.TryParse(candidate.UserName[..32], out Guid guidForTenant))
        return (candidate, guidForTenant.ToString("D"));
    }

    return (null, null);
  }

  /// <summary>
  /// <para>Records the request into the database.</para>
  /// </summary>
  /// <param name="uri">The request URI.</param>
  /// <param name="content">The request content.</param>
  /// <returns>A SCIM request with assigned ID.</returns>
  private async Task<EXTScimRequest> AddRequestAsync(string uri, object? content)
  {
    string json = JsonConvert.SerializeObject(content);
    EXTScimRequest scimRequest = new EXTScimRequest
    {
      Size = json.Length,
      Source = ExtractSource.ScimApi,
      Time = DateTime.UtcNow,
      TotalRecords = 1,
      Uri = uri,
      Content = json
    };
    Db.Set<EXTScimRequest>().Add(scimRequest);
    await Db.SaveChangesAsync();
    return scimRequest;
  }

  /// <summary>
  /// <para>Updates the SCIM request row with the outcome of its processing.</para>
  /// </summary>
  /// <param name="scimRequest">The tracked SCIM request entity.</param>
  /// <param name="uri">The request URI (may include additional path information).</param>
  /// <param name="validationErrors">The number of validation errors encountered by the request.</param>
  /// <param name="recordErrors">The number of record-level errors encountered by the request.</param>
  /// <param name="totalTime">The total time the request took to process, in milliseconds.</param>
  private async Task CompleteRequestAsync(EXTScimRequest scimRequest, string uri, int validationErrors, int recordErrors, long totalTime)
  {
    try
    {
      if (Db.Entry(scimRequest).State == EntityState.Detached)
        Db.Set<EXTScimRequest>().Attach(scimRequest);
      scimRequest.Uri = uri;
      scimRequest.ValidationErrors = validationErrors;
      scimRequest.RecordErrors = recordErrors;
      scimRequest.TotalTime = totalTime;
      await Db.SaveChangesAsync();
    }
    catch (Exception ex)
    {
      // Failing to update the SCIM request outcome must not fail the request itself
      _log.Error(ex, "Unable to record the outcome of SCIM request {0}: {1}", scimRequest.Id, ex.GetBaseException().Message);
    }
  }

  /// <summary>
  /// <para>Records a failure in both the extraction log and an administrator alert email.</para>
  /// </summary>
  /// <param name="kind">A short tag indicating the kind of operation that failed.</param>
  /// <param name="message">The detailed error message.</param>
  /// <param name="requestId">The generated request identifier.</param>
  /// <param name="json">The JSON object to log.</param>
  /// <param name="correlationIdentifier">An arbitrary value that uniquely identifies the request.</param>
  private async Task LogFailureAsync(string kind, string message, int requestId, object? json, string correlationIdentifier)
  {
    // discard any pending (rolled-back) database state before recording the failure
    Db.ChangeTracker.Clear();

    try
    {
      await ExtLogAsync(kind, message, requestId, 1, json, EtlErrorType.ScimRequestError);
    }
    catch (Exception ex)
    {
      // Failing to log the failure must not mask the original error
      _log.Error(ex, "Unable to record the SCIM log '{0}' of request {1}: {2}", kind, requestId, ex.GetBaseException().Message);
    }

    QueueScimAlertEmail($"Correlation: {correlationIdentifier}\r\nMessage: {message}");
  }

  /// <summary>
  /// <para>Appends a log entry to the extraction logs table.</para>
  /// </summary>
  /// <param name="kind">The kind of the log.</param>
  /// <param name="message">The log message.</param>
  /// <param name="requestId">The request identifier.</param>
  /// <param name="recordNumber">The record number in the request.</param>
  /// <param name="json">The JSON object to log.</param>
  /// <param name="errorType">The optional error type.</param>
  private async Task ExtLogAsync(string kind, string message, int requestId, int? recordNumber, Object? json = null, EtlErrorType? errorType = null)
  {
    Db.Set<EXTScimLog>().Add(new EXTScimLog
    {
      RequestId = requestId,
      RecordNumber = recordNumber,
      Time = DateTime.UtcNow,
      Kind = kind,
      Message = message,
      ErrorCode = errorType.HasValue ? ((int)errorType.Value).ToString() : null,
      JsonData = json is not null? JsonConvert.SerializeObject(json) : null
    });
    await Db.SaveChangesAsync();
  }

  /// <summary>
  /// <para>Queues the SCIM provisioning alert email as a background job.</para>
  /// </summary>
  /// <param name="alertDescription">A description of the alert.</param>
  /// <remarks>
  /// <para>If unable to queue the alert to be sent, sends it directly.</para>
  /// </remarks>
  internal void QueueScimAlertEmail(string alertDescription)
  {
    try
    {
      _jobs.EnqueueImportant<IScimProvisioningService>(service => service.SendScimAlertEmail(alertDescription));
    }
    catch (Exception ex)
    {
      // send it directly, as queueing is not possible
      _log.Warning(ex, "Unable to queue the SCIM provisioning alert email, sending it directly: {0}", ex.GetBaseException().Message);
      try
      {
        SendScimAlertEmail(alertDescription);
      }
      catch (Exception send)
      {
        _log.Error(send, "Unable to send the SCIM provisioning alert email: {0}", send.GetBaseException().Message);
      }
    }
  }


  /// <summary>
  /// <para>Describes the configured schedule of the auto-user-admin job and its next occurrence.</para>
  /// </summary>
  /// <returns>The schedule description (HTML-encoded) and the next occurrence (time-zone-aware).</returns>
  private (string ScheduleHtml, string NextRun) DescribeAutoUserAdminSchedule()
  {
    // retrieve the considered job definition
    const string JobInternalRef = "job*auto-user-admin";
    SYSJob? job = Db.Set<SYSJob>().AsNoTracking().FirstOrDefault(x => x.InternalRef == JobInternalRef);

    // resolve the effective schedule (job row takes precedence over setting)
    string? schedule = job?.Schedule ?? Db.Set<REFSetting>().GetSetting<string>(JobInternalRef);
    if (string.IsNullOrWhiteSpace(schedule))
      return ("(not scheduled)", "(unknown)");

    // describe the schedule in natural language
    string scheduleHtml;
    try
    {
      scheduleHtml = ScheduleDescriptionToHtml(CronExpressionDescriptor.GetDescription(schedule));
    }
    catch (Exception)
    {
      scheduleHtml = System.Net.WebUtility.HtmlEncode(schedule);
    }

    // determine the next occurrence (time-zone-aware)
    CrontabSchedule? cron = CrontabSchedule.TryParse(schedule) ?? CrontabSchedule.TryParse(schedule, new CrontabSchedule.ParseOptions { IncludingSeconds = true });
    if (cron is null)
      return (scheduleHtml, "(unknown)");

    TimeZoneInfo timeZone = TimeZoneInfo.Utc;
    if (!string.IsNullOrEmpty(job?.Timezone))
    {
      try
      {
        timeZone = TimeZoneInfo.FindSystemTimeZoneById(job.Timezone);
      }
      catch (Exception)
      {
        // use the default time-zone
      }
    }
    DateTime next = cron.GetNextOccurrence(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone));
    return (scheduleHtml, FormatNextRun(next, timeZone.Id));
  }

  /// <summary>
  /// <para>HTML-encodes the schedule description and renders text delimited by double asterisks in bold.</para>
  /// </summary>
  /// <param name="description">The schedule description in natural language.</param>
  /// <returns>The HTML description.</returns>
  internal static string ScheduleDescriptionToHtml(string description)
  {
    string encoded = System.Net.WebUtility.HtmlEncode(description);
    return System.Text.RegularExpressions.Regex.Replace(encoded, @"\*\*(.+?)\*\*", "<b>$1</b>");
  }

  /// <summary>
  /// <para>Formats the next run of a schedule.</para>
  /// </summary>
  /// <param name="next">The next occurrence, in the schedule's time-zone.</param>
  /// <param name="timeZoneId">The time-zone identifier.</param>
  /// <returns>The formatted next run.</returns>
  internal static string FormatNextRun(DateTime next, string timeZoneId)
  {
    return next.ToString("MMM dd, yyyy 'at' hh:mm:ss tt", System.Globalization.CultureInfo.GetCultureInfo("en-US")) + $" ({timeZoneId})";
  }

  /// <summary>
  /// <para>Records an information message with the notification log.</para>
  /// </summary>
  /// <param name="correlationIdentifier">An arbitrary value that uniquely identifies the request.</param>
  /// <param name="identifier">The notification identifier.</param>
  /// <param name="message">The message to log.</param>
  private void Inform(string correlationIdentifier, long identifier, string message)
  {
    _log.Info($"SCIM {correlationIdentifier} <{identifier}>: {message}");
  }
}

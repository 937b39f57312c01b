/*
 * Keeps the account and request context for one dependency-injection scope and answers
 * feature-access questions for that account. Set serializes the account to JSON, keeps that string
 * in the instance and pushes the model to the remote cache under an "account:" key built from its
 * unique id. Get reads the instance JSON first and falls back to the remote cache. The feature
 * checks each call Get, then fetch the account's feature list through the attain cache, whose
 * loader asks the license service. TrySetRemoteRequestMetadata gathers client address, user agent
 * and host URL from the HTTP request and stores them, together with the current account, through
 * SetRequestContext.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Core.Contract.Cache;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Authentication;
using System.Threading;

namespace Attain.Api.Configuration;

/// <summary>
/// Exported as a scoped service under both interfaces it implements, so the state below belongs to
/// one scope's instance.
/// </summary>
[Export(typeof(IAccountContext), DependencyScope.Scoped)]
[Export(typeof(IAccountContextService), DependencyScope.Scoped)]
public class AccountContextService : IAccountContextService, IAccountContext
{
  private ExportFactory<IHttpContextAccessor> _contextAccessorFactory;
  private readonly IRemoteCache _remoteCache;
  private readonly ExportFactory<ILog> _logService;
  private readonly ExportFactory<IAttainCache> _attainCache;
  private readonly ExportFactory<ILicensesUtilityService> _licenseService;
  /// <summary>
  /// JSON of the account last given to Set or found in the remote cache. Get deserializes it again
  /// on every call, so each caller gets a new object and changes made to it are not kept.
  /// </summary>
  private string _currentContextJson;

  AccountContextModel IAccountContext.Current => Get();

  RequestContextModel IAccountContext.Request => GetRequestContext();

  IAccountContextService IAccountContext.Service => this;

  private IHttpContextAccessor Accessor => _contextAccessorFactory.Value;
  private ILog Log => _logService.Value;
  private IAttainCache Cache => _attainCache.Value;
  private ILicensesUtilityService License => _licenseService.Value;

  /// <summary>
  /// Only Set changes this id, and Get builds the remote-cache key from it.
  /// </summary>
  private Guid AccountUniqueId { get; set; } = Guid.Empty;

  /// <summary>
  /// Stays null until SetRequestContext runs, and while it is null GetRequestContext throws.
  /// </summary>
  private RequestContextModel RequestContext { get; set; }

  public AccountContextService(ExportFactory<IHttpContextAccessor> contextAccessorFactory, ExportFactory<ILog> logService, ExportFactory<ILicensesUtilityService> licenseService, ExportFactory<IAttainCache> attainCache, IRemoteCache remoteCache)
  {
    _contextAccessorFactory = contextAccessorFactory;
    _logService = logService;
    _licenseService = licenseService;
    _attainCache = attainCache;
    _remoteCache = remoteCache;
  }

  /// <summary>
  /// Deserializes the instance JSON when there is some. Otherwise it asks the remote cache and, on
  /// a hit, keeps that JSON for later calls. Returns null when neither source yields an object.
  /// </summary>
  public AccountContextModel Get()
  {
    if (_currentContextJson != null)
    {
      var fromSession = JsonConvert.DeserializeObject<AccountContextModel>(_currentContextJson);
      if (fromSession != null)
      {
        return fromSession;
      }
    }

    _remoteCache.TryGetItem($"account:{AccountUniqueId}", out var cached);
    if (cached != null)
    {
      // Only a cached Item whose deep copy is a RedisValue is read. Any other item type becomes
      // null through the as-cast, and the method falls through to return null.
      var item = cached.Item?.DeepCopy() as RedisValue?;
      if (item.HasValue && (!item.Value.IsNullOrEmpty))
      {
        var json = (string)item.Value;
        if (json != null)
        {
          var fromCache = JsonConvert.DeserializeObject<AccountContextModel>(json);
          if (fromCache != null)
          {
            // Remembering the JSON lets later calls in this scope skip the remote cache.
            _currentContextJson = json;
            return fromCache;
          }
        }
      }
    }

    return null;
  }

  public RequestContextModel GetRequestContext()
  {
    if (RequestContext != null)
    {
      return RequestContext;
    }

    // A scope in which no request context was ever set is reported as an authentication failure
    // rather than returning null.
    throw new AuthenticationException("Missing request context.");
  }

  private IList<FeatureType> GetFeaturesForAccount(int accountId)
  {
    var result = License.GetFeaturesForAccount(accountId);

    return result;
  }

  /// <summary>
  /// Casts the id to FeatureType and returns true when it appears in the current account's list or
  /// in the list for its non-proxy account. For example, ctx.Id 12 whose list lacks the feature
  /// plus NonProxyAccount.Id 5 whose list has it gives true. With no context both lists stay null
  /// and the result is false.
  /// </summary>
  public bool HasFeature(int ftrId)
  {
    Log.Info($"Checking the feature access: {ftrId}.");

    var stopWatch = new Stopwatch();
    stopWatch.Start();
    var result = false;
    var ctx = Get();
    var ftr = (FeatureType)ftrId;
    // ctx?.Id > 0 is false for a null context, so no lookup happens. AttainUserNotFoundException
    // from the license service makes the loader return null, which is treated as no features.
    var accountFeatures = ctx?.Id > 0 ? Cache.Get<IList<FeatureType>>(ctx.Id, $"features-for-account", () =>
    {
      try
      {
        return GetFeaturesForAccount(ctx.Id);
      }
      catch (AttainUserNotFoundException)
      {
        return null;
      }
    }) : null;

    // The loader here supplies null, so unlike the lookup above it never reaches the license
    // service.
    var proxyFeatures = ctx?.NonProxyAccount != null ? Cache.Get<IList<FeatureType>>(ctx.NonProxyAccount.Id, $"features-for-account", () =>
    {
      return null;
    }) : null;

    if (ctx != null)
    {
      if ((accountFeatures?.Contains(ftr) == true) || (proxyFeatures?.Contains(ftr) == true))
      {
        result = true;
      }
    }

    stopWatch.Stop();
    Log.TraceApi(GetType().Name, Utils.GetMethodName(), stopWatch.Elapsed);
    return result;
  }

  /// <summary>
  /// Checks a single account: expAccId when it is given, else the current context's Id. Unlike
  /// HasFeature it ignores the non-proxy account and lets license-service exceptions propagate.
  /// </summary>
  public bool HasFeatureActually(int ftrId, int? expAccId = null)
  {
    Log.Info($"Checking the feature access: {ftrId}.");

    var stopWatch = new Stopwatch();
    stopWatch.Start();
    var result = false;
    var ftr = (FeatureType)ftrId;
    IList<FeatureType> currentAccountFeatures;
    if (expAccId != null)
    {
      currentAccountFeatures = Cache.Get<IList<FeatureType>>(expAccId.Value, $"features-for-account", () =>
      {
        return GetFeaturesForAccount(expAccId.Value);
      });
    }
    else
    {
      var c = Get();
      // A missing context maps to id 0, which skips the lookup and yields false.
      var accountId = c?.Id ?? 0;
      currentAccountFeatures = accountId > 0 ? Cache.Get<IList<FeatureType>>(accountId, $"features-for-account", () =>
      {
        return GetFeaturesForAccount(accountId);
      }) : null;
    }


    if (currentAccountFeatures?.Contains(ftr) == true)
    {
      result = true;
    }

    stopWatch.Stop();
    Log.TraceApi(GetType().Name, Utils.GetMethodName(), stopWatch.Elapsed);
    return result;
  }

  /// <summary>
  /// Checks the account behind a proxy: when IsProxy is true it uses NonProxyAccount's id,
  /// otherwise the context's own id.
  /// </summary>
  public bool OriginalAccountHasFeature(int ftrId)
  {
    Log.Info($"Checking the feature access for the original account. FtrId: {ftrId}.");

    var stopWatch = new Stopwatch();
    stopWatch.Start();
    var result = false;
    var ctx = Get();

    if (ctx == null)
    { 
      return false; 
    }

    var ftr = (FeatureType)ftrId;
    // A proxy without NonProxyAccount gives null, which becomes 0. Unlike the other checks, id 0
    // still goes to the cache and its loader.
    var accountId = (ctx.IsProxy == true ? ctx.NonProxyAccount?.Id : ctx.Id) ?? 0;

    var accountFeatures = Cache.Get<IList<FeatureType>>(accountId, $"features-for-account", () =>
    {
      return GetFeaturesForAccount(accountId);
    });

    if (accountFeatures?.Contains(ftr) == true)
    {
      result = true;
    }
    else
    {
      result = false;
    }

    stopWatch.Stop();
    Log.TraceApi(GetType().Name, Utils.GetMethodName(), stopWatch.Elapsed);
    return result;
  }

  public void Remove()
  {
    throw new NotImplementedException();
  }

  /// <summary>
  /// Stores the account three ways: its UniqueId for the cache key, its JSON for Get's fast path,
  /// and the model itself in the remote cache. A null argument throws on the first line.
  /// </summary>
  public void Set(AccountContextModel accountContext)
  {
    AccountUniqueId = accountContext.UniqueId;
    _currentContextJson = JsonConvert.SerializeObject(accountContext);
    _remoteCache.Push($"account:{AccountUniqueId}", new AttainCacheItem
    {
      Item = accountContext
    });
  }
  
  /// <summary>
  /// When no account is passed, the stored account is left as it was and only the request context
  /// is replaced.
  /// </summary>
  public void SetRequestContext(RequestContextModel requestContext, AccountContextModel accountContext = null)
  {
    RequestContext = requestContext.DeepCopy();

    if (accountContext != null)
    {
      Set(accountContext);
    }
  }

  public void TrySetRemoteRequestMetadata(object actionContext = null)
  {
    TrySetRemoteRequestMetadata(actionContext, CancellationToken.None);
  }

  /// <summary>
  /// actionContext is used only when it is an MVC ActionContext. Otherwise the accessor's current
  /// HttpContext supplies the headers.
  /// </summary>
  public void TrySetRemoteRequestMetadata(object actionContext, CancellationToken cancellationToken)
  {
    var context = actionContext as ActionContext;

    // The accessor is filled from the action context only when it has no HttpContext, so an
    // existing one is never replaced.
    if (Accessor.HttpContext == null)
    {
      Accessor.HttpContext = context?.HttpContext;
    }

    var httpContext = context?.HttpContext ?? Accessor.HttpContext;
    var userAgent = httpContext?.Request?.Headers["User-Agent"].FirstOrDefault() ?? "(unknown)";
    var attainVersion = httpContext?.Request?.Headers["x-attain-version"].FirstOrDefault() ?? "";

    var hostUrl = "";

    if (httpContext?.Request != null)
    {
      var scheme = httpContext.Request.Scheme;
      var host = httpContext.Request.Host.Value;
      hostUrl = $"{scheme}://{host}";
    }

    // Reuses the stored request context object when there is one, so its other fields survive. The
    // four fields below are overwritten, and RequestData is always cleared.
    var requestCtx = RequestContext ?? new RequestContextModel();

    requestCtx.RemoteHostAddress = GetClientIpAddress(httpContext);
    requestCtx.RemoteHostUserAgent = userAgent;
    requestCtx.RequestHostUrl = hostUrl;
    requestCtx.RequestData = null;

    // Passing Get() saves the current account again, which pushes it to the remote cache again.
    // When Get returns null, only the request context changes.
    SetRequestContext(requestCtx, Get());
  }

  /// <summary>
  /// Takes the client address from the first entry of X-Forwarded-For, then from X-Real-IP, then
  /// from the connection's remote address, and returns an empty string when none is known.
  /// </summary>
  private string GetClientIpAddress(HttpContext httpContext)
  {
    if (httpContext == null)
    {
      return "";
    }

    var xForwardedFor = httpContext.Request.Headers["X-Forwarded-For"].FirstOrDefault();
    if (!string.IsNullOrEmpty(xForwardedFor))
    {
      var firstIp = xForwardedFor.Split(',')[0].Trim();
      return Utils.StripPort(firstIp) ?? "";
    }

    var xRealIp = httpContext.Request.Headers["X-Real-IP"].FirstOrDefault();
    if (!string.IsNullOrEmpty(xRealIp))
    {
      return Utils.StripPort(xRealIp) ?? "";
    }

    return httpContext.Connection.RemoteIpAddress?.ToString() ?? "";
  }

  /// <summary>
  /// Uses HasFeature, so the non-proxy account's features also grant access. A missing feature
  /// throws AttainException instead of returning false.
  /// </summary>
  public void ValidateFeature(int ftrId)
  {
    var hasFeature = HasFeature(ftrId);
    if (!hasFeature)
    {
      throw new AttainException("Security guard. Please contact the administrator.");
    }
  }
}

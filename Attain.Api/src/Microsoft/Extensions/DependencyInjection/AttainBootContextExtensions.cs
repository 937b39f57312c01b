/*
 * Gives the boot work an account and request context when no HTTP request exists. It loads the
 * administrator account together with its individual and status, and stores it as the account
 * context. It then sets a request context with a loopback address, a user agent built from the
 * assembly version and a new correlation id. Every service is resolved through Sfx, so a resolver
 * must be set first, as AttainCore.RunStarters does.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Extensions.DependencyInjection;

public static class AttainBootContextExtensions
{
    const string BootUserAgentPrefix = "AttainBoot";

    public static IApplicationBuilder UseAttainBootContext(this IApplicationBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder, nameof(builder));

        var db = Sfx.Resolve<AttainDbContext>();
        // Takes the lowest Id with RoleId 1. Example: accounts 7 and 3 both with RoleId 1 give 3.
        // With none, InvalidDataException stops the boot.
        var account = db.Set<CORAccount>()
            .Include(x => x.Ind)
            .ThenInclude(i => i!.Status)
            .Where(x => x.RoleId == 1)
            .OrderBy(x => x.Id)
            .FirstOrDefault()
            ?? throw new InvalidDataException("No administrator account found in the storage to bootstrap the application context.");

        // Bootstrap can run before the request pipeline has established an AccountContext.
        var accountContextService = Sfx.Resolve<IAccountContextService>();
        // Fields with no individual fall back: IndividualId becomes 0, the first name becomes the
        // login, and IndividualActive is false.
        accountContextService.Set(new AccountContextModel
        {
            Id = account.Id,
            Title = account.Login,
            ShortTitle = account.Login,
            Name = account.Login,
            IndividualId = account.IndId ?? 0,
            IndividualFirstName = account.Ind?.FirstName ?? account.Login,
            IndividualActive = account.IndId.HasValue && account.Ind!.Status!.Open,
            RoleId = account.RoleId,
            UniqueId = account.UniqueId
        });

        var version = typeof(AttainBootContextExtensions)
            .Assembly
            .GetName()
            .Version?
            .ToString(3) ?? "unknown";

        // The user agent takes the form "AttainBoot/1.2.3", so log entries written during boot can
        // be told apart from requests.
        accountContextService.SetRequestContext(new RequestContextModel
        {
            RemoteHostAddress = "127.0.0.1",
            RemoteHostUserAgent = $"{BootUserAgentPrefix}/{version}",
            RequestHostUrl = "/".IsDefaultOrGetAppSettingString("SiteLink"),
            CorrelationId = Guid.NewGuid()
        }, accountContext: null);

        return builder;
    }
}

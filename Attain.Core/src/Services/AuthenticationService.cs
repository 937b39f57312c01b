/*
 * Signs users in by checking credentials with the authentication provider registered as "SQL",
 * then loading the account and storing an AccountContextModel built from it in AccountContext.
 * SignIn only verifies credentials. SignInAsync calls it first and builds and publishes the
 * context only on success.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
  [ServiceFilter, ServiceExport(typeof(IAuthenticationService), typeof(ICoreService), DependencyScope.Scoped)]
  public class AuthenticationService : CoreService, IAuthenticationService
  {
    private ExportFactory<IAuthenticationProviderFactory> _authenticationProviderFactory;

    private IAuthenticationProviderFactory Authentication
    {
      get
      {
        // Reads Value from the export factory on each access instead of keeping the provider in a
        // field.
        return _authenticationProviderFactory.Value;
      }
    }

    public AuthenticationService(ExportFactory<IAuthenticationProviderFactory> authenticationProviderFactory, CoreDependencies coreDependencies) : base(coreDependencies)
    {
      _authenticationProviderFactory = authenticationProviderFactory;
    }
    /// <inheritdoc/>
    [LogBefore("perform user sign in for '{username}'")]
    public Boolean SignIn(String username, String password, out String? message)
    {
      // The out parameter is cleared first, and the provider's Authenticate then supplies the
      // final message.
      message = null;
      // The provider key is fixed, so every sign-in through this service uses the "SQL" provider.
      var provider = Authentication.Get("SQL");
      return provider.Authenticate(username, password, out message);
    }
    /// <inheritdoc/>
    [LogBefore("perform user sign in async for {username}")]
    public async Task<AccountContextModel> SignInAsync(String username, String password)
    {
      if (!SignIn(username, password, out String? error))
      {
        throw new AttainSignInException(error);
      }
      // Credentials are checked with the username as typed, but the account is looked up by its
      // lowercased form. A missing account throws even after the provider has accepted the
      // credentials.
      var acc = Db.Set<CORAccount>().SingleByAccName(username.ToLower(), false) ?? throw new AttainSignInException("The account does not exist.");
      // For an account with login x1 and no individual, Title, ShortTitle and IndividualFirstName
      // are x1, IndividualId is 0 and IndividualActive is false. With an IndId but no loaded Ind,
      // Title is null.
      var am = new AccountContextModel
      {
        Id = acc.Id,
        Title = acc.IndId is not null ? acc.Ind?.GetIndTitle() : acc.Login,
        ShortTitle = acc.IndId is not null ? acc.Ind?.GetIndShortTitle() : acc.Login,
        Name = acc.Login,
        IndividualId = acc.IndId ?? 0,
        IndividualFirstName = acc.Ind?.FirstName ?? acc.Login,
        IndividualActive = (acc.IndId is not null) && (acc.Ind?.Status?.Open == true),
        RoleId = acc.RoleId,
        Role = acc.Role?.Title ?? EDefaultType.None.ToString(),
        UniqueId = acc.UniqueId
      };
      // The context is stored before remote request metadata is attempted, and the same model is
      // returned to the caller.
      AccountContext.Service.Set(am);
      AccountContext.Service.TrySetRemoteRequestMetadata();
      return await Task.FromResult(am);
    }
  }
}

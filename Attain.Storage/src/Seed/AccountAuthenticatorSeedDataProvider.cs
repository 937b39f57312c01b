#nullable enable

using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Attain.Storage.Seed;

/// <summary>
/// Seeds the ADFS authenticator that single sign-on identities belong to: an individual's account and the ETL link an
/// identity to an account only through an ADFS authenticator (and only while single sign-on with ADFS is on).
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Authenticators)]
public class AccountAuthenticatorSeedDataProvider : SeedDataProviderWithContextBase<AccountAuthenticator, AttainDbContext>
{
    public AccountAuthenticatorSeedDataProvider() : base(e => e.Title)
    {
    }

    public override IList<SeedItem<AccountAuthenticator>> GetEntities()
    {
        var result = new List<SeedItem<AccountAuthenticator>>();
        result.New(new AccountAuthenticator
        {
            Title = "ADFS",
            Authentication = AuthType.ADFS,
            SingleSignOn = SingleSignOnType.WebAndMobile,
            Active = true,
            Default = true
        });
        return result;
    }
}

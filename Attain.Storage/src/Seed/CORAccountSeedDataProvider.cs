#nullable enable

using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Misc;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Attain.Storage.Seed;

/// <summary>
/// Seeds the administrator account named by the setting Storage.SeedAdmin ('Seed username to add at
/// initialization'), when no account has that login yet. The account gets a one-time temporary password,
/// written to the console once at seed time: the first sign-in with it asks for a new password
/// (the code's own temporary-password flow), or the administrator uses Forgot Password (the reset link).
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Accounts)]
public class CORAccountSeedDataProvider : SeedDataProviderWithContextBase<CORAccount, AttainDbContext>
{
    private const string TemporaryPasswordChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

    private readonly AttainSettings _attainSettings;

    public CORAccountSeedDataProvider(AttainSettings attainSettings) : base(e => e.Login)
    {
        _attainSettings = attainSettings;
    }

    public override IList<SeedItem<CORAccount>> GetEntities()
    {
        var result = new List<SeedItem<CORAccount>>();

        // Logins are looked up lowercased at sign-in (SingleByAccName).
        var login = _attainSettings.Storage?.SeedAdmin?.Trim().ToLower();
        if (string.IsNullOrEmpty(login) || db.Set<CORAccount>().Any(a => a.Login == login))
            return result;

        var temporaryPassword = RandomNumberGenerator.GetString(TemporaryPasswordChars, 16);
        result.New(new CORAccount
        {
            Login = login,
            Password = PasswordHash.CreateHash(temporaryPassword),
            PasswordTemporary = true,
            Active = true,
            RoleId = (int)Role.Administrator,
            UniqueId = Guid.NewGuid(),
            LiveDate = DateTime.UtcNow
        });
        Console.WriteLine($"Seeded the administrator account '{login}' with the temporary password '{temporaryPassword}'; the first sign-in asks for a new password.");

        return result;
    }
}

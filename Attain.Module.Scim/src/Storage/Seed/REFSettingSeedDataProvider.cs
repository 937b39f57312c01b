/*
 * Seeds the SCIM module's three global settings, keyed by InternalRef. It reads the reference
 * strings from ScimSettingRefs and sets defaults: the module starts disabled, there is a report
 * email, and the authentication token is freshly generated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Attain.Contract.Enums;
using Attain.Module.Scim;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Scim.Storage.Seed;

/// <summary>
/// Exported as a seed data provider with seeder priority 20. The template seeder in this module
/// uses 190.
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(20)]
public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
{
    public REFSettingSeedDataProvider() 
        : base(e => e.InternalRef) { }

    public override IList<SeedItem<REFSetting>> GetEntities() {
        var refs = new ScimSettingRefs();

        // "0" is the disabled value of the Bool setting. GenerateToken runs every time GetEntities
        // is called, so each call produces a different token value.
        return new List<SeedItem<REFSetting>>()
            .New(new REFSetting() {
                InternalRef = refs.ScimModuleEnabled,
                DataType = SettingDataType.Bool,
                Title = "SCIM Module for RALDEDEX Enabled",
                Value = "0"
            })
            .New(new REFSetting() {
                InternalRef = refs.ScimModuleToken,
                DataType = SettingDataType.String,
                Title = "SCIM Module Authentication Token",
                Value = GenerateToken()
            })
            .New(new REFSetting() {
                InternalRef = refs.ScimModuleReportEmail,
                DataType = SettingDataType.String,
                Title = "SCIM Module Report Email",
                Value = "support@provider.example"
            });
    }

    /// <summary>
    /// Uses the cryptographic random generator to draw 256 characters from 36 symbols (A–Z, 0–9),
    /// which gives about 256 × 5.17 ≈ 1323 bits of randomness.
    /// </summary>
    static string GenerateToken() {
        // 256-char token.
        return RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 256);
    }
}

/*
 * Supplies the Sources module's default configuration as REFSetting rows, one per setting, for a
 * seeding pipeline that discovers providers through the ISeedDataProvider export. The constructor
 * gives the base class InternalRef as the selector that identifies each row, and GetEntities
 * returns the full fixed list. Each key carries the "sources*" prefix followed by a setting name.
 * The values are grouped by the in-line comments into storage connection, pre-signed URLs, working
 * set, change detection, performance safeguards, safety limits, OCR, auto-extraction and
 * summaries.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Seed;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Attain.Module.Sources.Storage.Seed;

/// <summary>
/// Exported under the ISeedDataProvider interface so the seeding code finds it by that type, and
/// tagged with seeder priority 21; REFSourceAuthoritySeedDataProvider in this module carries no
/// priority tag.
/// </summary>
[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(21)]
public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
{
    /// <summary>
    /// InternalRef is the identifying key handed to the base class, so each entry below needs a
    /// distinct InternalRef string. Two rows with the same suffix after "sources*" would share one
    /// key.
    /// </summary>
    public REFSettingSeedDataProvider(Lazy<RoleConfigurator> lazyRoleConfigurator) : base(e => e.InternalRef)
    { }

    /// <summary>
    /// Builds a new list on every call, so a caller that edits the returned list does not change
    /// what later calls return. Entries appear in the order they are chained.
    /// </summary>
    public override IList<SeedItem<REFSetting>> GetEntities()
    {
        // Each New call adds one seed item and returns the list for the next call. Every Value is
        // a string whatever its DataType: BOOLEAN rows use "1" for on and "0" for off, and INTEGER
        // rows hold digits. Units live only in the titles, so a reader converts per title. For
        // example, the extraction timeout "300" is seconds, or five minutes, and the pre-signed
        // expiration "60" is minutes. The max file size 104857600 is bytes, which is 100 × 1024 ×
        // 1024. The secret key row alone uses the ENCRYPTED data type.
        return new List<SeedItem<REFSetting>>()
            // Module Configuration
            .New(new REFSetting() { InternalRef = "sources*s3-service-url", DataType = SettingDataType.STRING, Title = "Sources S3 Service URL", Value = "http://localhost:9000" })
            .New(new REFSetting() { InternalRef = "sources*s3-access-key", DataType = SettingDataType.STRING, Title = "Sources S3 Access Key", Value = "YOUR_S3_ACCESS_KEY" })
            .New(new REFSetting() { InternalRef = "sources*s3-secret-key", DataType = SettingDataType.ENCRYPTED, Title = "Sources S3 Secret Key", Value = "YOUR_S3_SECRET_KEY" })
            .New(new REFSetting() { InternalRef = "sources*s3-region", DataType = SettingDataType.STRING, Title = "Sources S3 Region", Value = "us-east-1" })
            .New(new REFSetting() { InternalRef = "sources*s3-bucket-name", DataType = SettingDataType.STRING, Title = "Sources S3 Bucket Name", Value = "v7amdev.melsavik.com" })
            .New(new REFSetting() { InternalRef = "sources*s3-force-path-style", DataType = SettingDataType.BOOLEAN, Title = "Sources S3 Force Path Style", Value = "1" })
            .New(new REFSetting() { InternalRef = "sources*s3-use-https", DataType = SettingDataType.BOOLEAN, Title = "Sources S3 Use HTTPS", Value = "0" })
            
            // Pre-Signed URL Configuration
            .New(new REFSetting() { InternalRef = "sources*s3-presigned-expiration", DataType = SettingDataType.INTEGER, Title = "Sources S3 Pre-Signed URL Expiration (minutes)", Value = "60" })
            .New(new REFSetting() { InternalRef = "sources*s3-max-file-size", DataType = SettingDataType.INTEGER, Title = "Sources S3 Maximum File Size (bytes)", Value = "104857600" })
            
            // Working-Set Configuration
            .New(new REFSetting() { InternalRef = "sources*working-set-token-budget", DataType = SettingDataType.INTEGER, Title = "Sources Working-Set Token Budget", Value = "100000" })
            .New(new REFSetting() { InternalRef = "sources*working-set-short-summary-target", DataType = SettingDataType.INTEGER, Title = "Sources Working-Set Short Summary Target Tokens", Value = "1000" })
            .New(new REFSetting() { InternalRef = "sources*working-set-detailed-summary-target", DataType = SettingDataType.INTEGER, Title = "Sources Working-Set Detailed Summary Target Tokens", Value = "10000" })
            .New(new REFSetting() { InternalRef = "sources*working-set-include-records", DataType = SettingDataType.BOOLEAN, Title = "Sources Working-Set Include Records", Value = "1" })
            .New(new REFSetting() { InternalRef = "sources*working-set-source-budget-pct", DataType = SettingDataType.INTEGER, Title = "Sources Working-Set Source Budget Percentage", Value = "60" })
            .New(new REFSetting() { InternalRef = "sources*working-set-record-short-target", DataType = SettingDataType.INTEGER, Title = "Sources Working-Set Record Short Summary Target Tokens", Value = "500" })
            .New(new REFSetting() { InternalRef = "sources*working-set-record-detailed-target", DataType = SettingDataType.INTEGER, Title = "Sources Working-Set Record Detailed Content Target Tokens", Value = "2000" })

            // Change Detection Configuration
            .New(new REFSetting() { InternalRef = "sources*change-detection-enabled", DataType = SettingDataType.BOOLEAN, Title = "Sources Change Detection Enabled", Value = "1" })
            .New(new REFSetting() { InternalRef = "sources*change-retention-days", DataType = SettingDataType.INTEGER, Title = "Sources Change Event Retention Days", Value = "90" })
            .New(new REFSetting() { InternalRef = "sources*change-batch-size", DataType = SettingDataType.INTEGER, Title = "Sources Change Query Batch Size", Value = "100" })

            // Performance Safeguard Configuration
            .New(new REFSetting() { InternalRef = "sources*perf-max-working-set-records", DataType = SettingDataType.INTEGER, Title = "Sources Max Working-Set Records", Value = "50" })
            .New(new REFSetting() { InternalRef = "sources*perf-max-working-set-sources", DataType = SettingDataType.INTEGER, Title = "Sources Max Working-Set Sources", Value = "100" })
            .New(new REFSetting() { InternalRef = "sources*perf-max-working-set-chars", DataType = SettingDataType.INTEGER, Title = "Sources Max Working-Set Characters", Value = "500000" })
            .New(new REFSetting() { InternalRef = "sources*perf-safeguards-enabled", DataType = SettingDataType.BOOLEAN, Title = "Sources Performance Safeguards Enabled", Value = "1" })

            // Safety Limits
            .New(new REFSetting() { InternalRef = "sources*extraction-timeout-secs", DataType = SettingDataType.INTEGER, Title = "Sources Extraction Timeout (seconds)", Value = "300" })
            .New(new REFSetting() { InternalRef = "sources*ocr-timeout-secs", DataType = SettingDataType.INTEGER, Title = "Sources OCR Timeout (seconds)", Value = "300" })
            .New(new REFSetting() { InternalRef = "sources*max-extraction-size-mb", DataType = SettingDataType.INTEGER, Title = "Sources Max Extraction Size (MB)", Value = "100" })
            .New(new REFSetting() { InternalRef = "sources*max-ocr-pages", DataType = SettingDataType.INTEGER, Title = "Sources Max OCR Pages", Value = "500" })

            // OCR Configuration
            .New(new REFSetting() { InternalRef = "sources*ocr-enabled", DataType = SettingDataType.BOOLEAN, Title = "Sources OCR Enabled", Value = "1" })
            .New(new REFSetting() { InternalRef = "sources*ocr-language", DataType = SettingDataType.STRING, Title = "Sources OCR Language", Value = "en" })

            // Auto-Extraction Configuration
            .New(new REFSetting() { InternalRef = "sources*auto-extract-on-accept", DataType = SettingDataType.BOOLEAN, Title = "Sources Auto-Extract on Acceptance", Value = "1" })

            // Summary Configuration
            .New(new REFSetting() { InternalRef = "sources*summary-short-target", DataType = SettingDataType.INTEGER, Title = "Sources Summary Short Target Tokens", Value = "2000" })
            .New(new REFSetting() { InternalRef = "sources*summary-detailed-target", DataType = SettingDataType.INTEGER, Title = "Sources Summary Detailed Target Tokens", Value = "20000" })
            .New(new REFSetting() { InternalRef = "sources*summary-temperature", DataType = SettingDataType.INTEGER, Title = "Sources Summary LLM Temperature", Value = "0.3" });
    }
}

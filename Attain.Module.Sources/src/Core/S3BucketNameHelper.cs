using System;
using System.Linq;

namespace Attain.Module.Sources.Core;

/// <summary>
/// Helper for generating and validating S3 keys.
/// </summary>
public static class S3BucketNameHelper
{
    /// <summary>
    /// Builds the object key for an artifact stored in S3.
    /// Pattern: "{ArtifactId}/{sanitized-filename}"
    /// </summary>
    /// <param name="artifactId">The system-assigned artifact id (positive).</param>
    /// <param name="fileName">The original file name to incorporate into the key.</param>
    /// <returns>The object key for the uploaded artifact.</returns>
    public static string BuildObjectKey(int artifactId, string fileName)
    {
        if (artifactId <= 0)
        {
            throw new ArgumentException("Artifact ID must be positive.", nameof(artifactId));
        }

        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentNullException(nameof(fileName), "File name cannot be null or empty.");
        }

        var sanitizedFileName = SanitizeFileName(fileName);
        return $"{artifactId}/{sanitizedFileName}";
    }

    /// <summary>
    /// Validates whether the given string complies with Amazon S3 bucket naming rules.
    /// </summary>
    /// <param name="bucketName">The candidate bucket name.</param>
    /// <returns><c>true</c> if valid; otherwise, <c>false</c>.</returns>
    public static bool IsValidBucketName(string bucketName)
    {
        if (string.IsNullOrWhiteSpace(bucketName) || bucketName.Length < 3 || bucketName.Length > 63)
        {
            return false;
        }

        if (!char.IsLetterOrDigit(bucketName[0]) || !char.IsLetterOrDigit(bucketName[^1]))
        {
            return false;
        }

        foreach (var c in bucketName)
        {
            if (!((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')) && c != '.' && c != '-')
            {
                return false;
            }
        }

        if (bucketName.Contains(".."))
        {
            return false;
        }

        var parts = bucketName.Split('.');
        if (parts.Length == 4)
        {
            var isIpAddress = parts.All(p => int.TryParse(p, out _));
            if (isIpAddress)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Sanitizes a file name for safe storage as an object key (replaces invalid chars).
    /// </summary>
    public static string SanitizeFileName(string fileName)
    {
        return new string(fileName.Select(c =>
            char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_'
        ).ToArray());
    }
}

/*
 * Defines the envelope the services return. It holds a success flag, a typed result, optional
 * exception, validation, feature, security, account-setting and site-setting data, the product
 * version and an elapsed time. The non-generic AttainResponse fixes the result type to object for
 * callers that need no typed result. Every constructed response is stamped with the product
 * version, and all other members stay empty or default until the caller fills them.
 */
using System.Collections.Generic;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Contract.Enums;

namespace Attain.Contract
{
    /// <summary>
    /// Generic Attain service response container.
    /// </summary>
    /// <typeparam name="TModel">Model</typeparam>
    public class AttainResponse<TModel>
    {
        /// <summary>
        /// Indicates the request was successfully processed or was not able to be processed.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Requested data collection.
        /// </summary>
        public TModel Result { get; set; } = default!;

        /// <summary>
        /// Errors needing to be reported.
        /// </summary>
        public IList<ExceptionModel>? Exceptions { get; set; }

        /// <summary>
        /// Validation errors needing to be reported.
        /// </summary>
        public IList<ValidationErrorModel>? ValidationErrors { get; set; }

        /// <summary>
        /// Requested feature set.
        /// </summary>
        public IList<FeatureType>? Features { get; set; }

        /// <summary>
        /// List of assigned audience filters
        /// </summary>
        public SecuritySettingsModel? Security { get; set; }

        /// <summary>
        /// Account settings collection.
        /// </summary>
        public dynamic? AccountSettings { get; set; }

        /// <summary>
        /// Site settings.
        /// </summary>
        public SiteSettingsModel? SiteSettings { get; set; }

        /// <summary>
        /// Attain version.
        /// </summary>
        public string AttainVersion { get; set; } = string.Empty;

        /// <summary>
        /// Elpased time in milliseconds when the response was sent.
        /// </summary>
        public long ElapsedTime { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttainResponse()
        {
            // Taken from AssemblyInfo.ProductFileVersion, so every response reports the build's
            // version. The non-generic subclass runs this constructor too, and the public setter
            // can still overwrite the value afterward.
            AttainVersion = AssemblyInfo.ProductFileVersion;
        }
    }

    /// <summary>
    /// Quick response handler.
    /// </summary>
    public class AttainResponse : AttainResponse<object>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AttainResponse()
        {
        }
    }
}

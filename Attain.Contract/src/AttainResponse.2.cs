/*
 * Common response envelope: a typed result plus a success flag, exceptions, validation errors and
 * the site, account and security context of the request.
 */
using Attain.Contract.Enums;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using System.Collections.Generic;

namespace Attain.Contract
{
    public class AttainResponse<TModel>
    {
        public AttainResponse()
        {
            // Every response carries the contract library's version string, set at construction.
            AttainVersion = AssemblyInfo.ProductFileVersion;
        }

        public bool Success { get; set; }

        public TModel Result { get; set; }

        public IList<ExceptionModel> Exceptions { get; set; }

        public IList<ValidationErrorModel> ValidationErrors { get; set; }

        public IList<FeatureType> Features { get; set; }

        public SecuritySettingsModel Security { get; set; }

        public object AccountSettings { get; set; }

        public SiteSettingsModel SiteSettings { get; set; }

        public string AttainVersion { get; set; }

        public long ElapsedTime { get; set; }
    }

    /// <summary>
    /// Non-generic shorthand whose Result is object.
    /// </summary>
    public class AttainResponse : AttainResponse<object>
    {
    }
}

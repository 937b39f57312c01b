/*
 * Looks up a typed setting by choosing its key string from a shared ScimSettingRefs instance
 * through a lambda, then passing that key to GetSetting on the REFSetting set.
 */
using System;
using System.Linq.Expressions;
using Attain.Storage.Entities;
using Attain.Module.Scim;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Scim.Storage;

public class ScimSettingRefs {
    public string ScimModuleEnabled = "ref*scim-module-enabled";
    public string ScimModuleToken = "ref*scim-module-token";
    public string ScimModuleReportEmail = "ref*scim-module-report-email";
}

public static class ScimSettingSetExtensions {
    static readonly ScimSettingRefs Refs = new ScimSettingRefs();

    public static TType GetScimSetting<TType>(this DbSet<REFSetting> set, Expression<Func<ScimSettingRefs, string>> labelExpression) {
        // The expression is compiled on every call and run against the static Refs, so r =>
        // r.ScimModuleToken yields "ref*scim-module-token".
        var key = labelExpression.Compile().Invoke(Refs);
        
        return set.GetSetting<TType>(key);
    }
}

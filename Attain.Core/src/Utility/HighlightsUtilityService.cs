/*
 * Tracks which release highlights an account has seen, keyed by the running product's file
 * version. Highlight rows are filtered by an Active flag and by a ProductVersion string compared
 * exactly with that version. GetListUnseen reads two account fields that Done and RemindMeLater
 * write: Highlights, the last version acknowledged, and RemindLater, a UTC snooze time. Done
 * records the current version and clears the snooze; RemindMeLater clears the version and snoozes
 * for seven days. The async methods wrap the synchronous ones through Task.FromResult.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Core.Utility;
using Attain.Storage.Entities;



using Attain.Contract;

using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;



namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IHighlightsUtilityService), typeof(IUtilityService))]
    public class HighlightsUtilityService : UtilityService, IHighlightsUtilityService
    {
        #region ctor(s)

          public HighlightsUtilityService(CoreDependencies coreDependencies)
            : base(coreDependencies)
        {
          }

        #endregion ctor(s)

        #region IHighlightsUtilityService

        [LogBefore("list of highlights for current version.")]
        public async Task<string[]> GetListAsync()
        {
            return await Task.FromResult(GetList());
        }

        [LogBefore("list of unseen highlights for current version.")]
        public async Task<string[]> GetListUnseenAsync()
        {
            return await Task.FromResult(GetListUnseen());
        }

        [LogBefore("list of highlights for version '{version}'.")]
        public async Task<string[]> GetListForAsync(string version)
        {
            return await Task.FromResult(GetListFor(version));
        }

        [LogBefore("list of release versions with active highlights.")]
        public async Task<string[]> GetVersionsAsync()
        {
            return await Task.FromResult(GetVersions());
        }

        [LogBefore("marking highlights as read, so they are not displayed again.")]
        public async Task<string> DoneAsync()
        {
            return await Task.FromResult(Done());
        }

        [LogBefore("schedule highlights to be displayed again after a period of time.")]
        public async Task<string> RemindMeLaterAsync()
        {
            return await Task.FromResult(RemindMeLater());
        }

        #endregion IHighlightsUtilityService

        #region Methods

        [LogBefore("list of highlights for current version.")]
        public string[] GetList()
        {
            var ver = GetProductFileVersion();
            
            return Db.Set<SYSHighlight>()
                .Where(h => h.Active && h.ProductVersion == ver)
                .Select(h => h.Highlight).ToArray();
        }

        [LogBefore("list of unseen highlights for current version.")]
        public string[] GetListUnseen()
        {
            string[] list = null;
            var accId = AccountContext.Service.Get().Id;
            var ver = GetProductFileVersion();
            // SingleOrDefault leaves list null when no account matches, so callers can get null
            // here rather than an empty array.
            var acc = Db.Set<CORAccount>().SingleOrDefault(a => a.Id == accId);
            if (acc != null)
            {
                // The result is empty when the account has already acknowledged this exact
                // version, or when its snooze is still in the future. After RemindMeLater nulls
                // Highlights, the list returns once RemindLater passes; after Done it stays empty
                // until the product version changes.
                list = ver == acc.Highlights || acc.RemindLater > DateTime.UtcNow ? new string[]{}
                    : Db.Set<SYSHighlight>()
                    .Where(h => h.Active && h.ProductVersion == ver)
                    .Select(h => h.Highlight).ToArray();
            }
            return list;
        }

        [LogBefore("list of highlights for version '{version}'.")]
        public string[] GetListFor(string version)
        {
            // The Version constructor throws for null or unparsable input such as "abc", so such
            // calls fail before any query; the query itself compares the raw string.
            var verObj = new Version(version);
            
            return Db.Set<SYSHighlight>()
                .Where(h => h.Active && h.ProductVersion == version)
                .Select(h => h.Highlight).ToArray();
        }

        [LogBefore("list of release versions with active highlights.")]
        public string[] GetVersions()
        {
            // Distinct runs in the database, then AsEnumerable moves the ordering into memory
            // where Version.TryParse can run. Sorting is numeric, so "1.10.0" comes before
            // "1.9.2"; strings that fail to parse map to null and sort after every valid version.
            return Db.Set<SYSHighlight>()
                .Where(h => h.Active)
                .Select(h => h.ProductVersion).Distinct().AsEnumerable()
                .OrderByDescending(x => Version.TryParse(x, out var v) ? v : null).ToArray();
        }

        [LogBefore("marking highlights as read, so they are not displayed again.")]
        public string Done()
        {
            var accId = AccountContext.Service.Get().Id;
            var ver = GetProductFileVersion();
            // Single throws when the account row is missing, unlike the null result in
            // GetListUnseen.
            var acc = Db.Set<CORAccount>().Single(a => a.Id == accId);
            acc.Highlights = ver;
            acc.RemindLater = null;
            Db.SaveChanges();
            return acc.Highlights;
        }

        [LogBefore("schedule highlights to be displayed again after a period of time.")]
        public string RemindMeLater()
        {
            var accId = AccountContext.Service.Get().Id;
            var acc = Db.Set<CORAccount>().Single(a => a.Id == accId);
            acc.Highlights = null;
            // The snooze ends seven days from now in UTC. The returned text is ToString of the
            // nullable DateTime, so its format follows the current culture.
            acc.RemindLater = DateTime.UtcNow.AddDays(7);
            Db.SaveChanges();
            return acc.RemindLater.ToString();
        }

        private string GetProductFileVersion()
        {
            // GetEntryAssembly can return null in some hosts, so the executing assembly is used as
            // a fallback.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // This string is what both SYSHighlight.ProductVersion and the account's Highlights
            // are compared against, so highlight rows must store the version in exactly this form.
            return fileVersionInfo.FileVersion;
        }

        #endregion Methods
    }
}

/*
 * Keeps one free-text memory string per account in GAIChatUserSetting, the same field the
 * chat-setting reads attach as UserMemory. Update and append create the row on first use, clear
 * blanks an existing row without creating one, and get reads without tracking. Each write loads
 * the row tracked, changes it and saves once.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Module.AI.Storage;
using Attain.Storage.Entities;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// The service is registered per scope, so each scope gets its own instance.
    /// </summary>
    [ServiceExport(typeof(IChatUserSettingsUtilityService), typeof(IAiCoreUtilityService), DependencyScope.Scoped)]
    public class ChatUserSettingsUtilityService : AiCoreUtilityService, IChatUserSettingsUtilityService
    {
        public ChatUserSettingsUtilityService(AiCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        /// <summary>
        /// Replaces the saved memory for an account.
        /// </summary>
        [LogBefore("update memory for account #{accountId}")]
        public async Task<string> UpdateMemoryAsync(int accountId, string memory, CancellationToken cancellationToken = default)
        {
            // The lookup is tracked so that the assignment below is saved.
            var setting = await Db.Set<GAIChatUserSetting>()
                .FirstOrDefaultAsync(s => s.AccountId == accountId, cancellationToken);

            // The first write for an account inserts the row, and later writes replace Memory.
            // Trimming keeps a null input null.
            if (setting is null)
            {
                setting = new GAIChatUserSetting
                {
                    AccountId = accountId,
                    Memory = memory?.Trim()
                };
                Db.Set<GAIChatUserSetting>().Add(setting);
            }
            else
            {
                setting.Memory = memory?.Trim();
            }

            await Db.SaveChangesAsync(cancellationToken);

            // Callers always get a string, because a null memory is returned as empty.
            return setting.Memory ?? string.Empty;
        }

        /// <summary>
        /// Appends a memory line for an account, creating the setting record when needed.
        /// </summary>
        [LogBefore("append memory for account #{accountId}")]
        public async Task<string> AppendMemoryAsync(int accountId, string memory, CancellationToken cancellationToken = default)
        {
            var setting = await Db.Set<GAIChatUserSetting>()
                .FirstOrDefaultAsync(s => s.AccountId == accountId, cancellationToken);

            if (setting is null)
            {
                setting = new GAIChatUserSetting
                {
                    AccountId = accountId,
                    Memory = memory?.Trim()
                };
                Db.Set<GAIChatUserSetting>().Add(setting);
            }
            else
            {
                // Joining rule: the existing text loses its trailing whitespace, then a line break
                // is added, then the trimmed new text. Existing "likes tables\n" plus " prefers
                // USD " stores "likes tables", a newline, then "prefers USD". Blank existing text
                // stores only the new text.
                var existing = setting.Memory ?? string.Empty;
                var builder = new System.Text.StringBuilder();
                if (!string.IsNullOrWhiteSpace(existing))
                {
                    builder.AppendLine(existing.TrimEnd());
                }
                if (!string.IsNullOrWhiteSpace(memory))
                {
                    builder.Append(memory.Trim());
                }
                setting.Memory = builder.ToString();
            }

            await Db.SaveChangesAsync(cancellationToken);

            return setting.Memory ?? string.Empty;
        }

        /// <summary>
        /// Clears the saved memory for an account.
        /// </summary>
        [LogBefore("clear memory for account #{accountId}")]
        public async Task<string> ClearMemoryAsync(int accountId, CancellationToken cancellationToken = default)
        {
            var setting = await Db.Set<GAIChatUserSetting>()
                .FirstOrDefaultAsync(s => s.AccountId == accountId, cancellationToken);

            // A missing row is not created. An existing row is set to empty rather than null, and
            // the method always returns empty.
            if (setting is not null)
            {
                setting.Memory = string.Empty;
                await Db.SaveChangesAsync(cancellationToken);
            }

            return string.Empty;
        }

        /// <summary>
        /// Retrieves saved user memory for an account.
        /// </summary>
        [LogBefore("get memory for account #{accountId}")]
        public async Task<string> GetMemoryAsync(int accountId, CancellationToken cancellationToken = default)
        {
            // Returns null when the account has no row or its Memory is null, unlike the write
            // methods, which return an empty string in that case.
            return await Db.Set<GAIChatUserSetting>()
                .AsNoTracking()
                .Where(s => s.AccountId == accountId)
                .Select(s => s.Memory)
                .FirstOrDefaultAsync(cancellationToken);
        }
    }
}

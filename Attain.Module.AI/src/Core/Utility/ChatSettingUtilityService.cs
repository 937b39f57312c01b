/*
 * Reads and writes GAIChatSetting rows through Entity Framework and returns them as
 * ChatSettingModel objects. Every read also attaches the current account's saved memory from
 * GAIChatUserSetting. GetByIdAsync alone also fills FixedMessage with the assistant instructions,
 * built from a markdown template, the configured fiscal-year range and today's UTC date. Writes
 * return the plain converted entity, without memory or instructions. Reads use no tracking, while
 * update and delete load tracked entities so that SaveChangesAsync sees their changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Converters.M2E;
using Attain.Module.AI.Core.Tools;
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
    /// Service for managing and querying GAIChatSetting entities
    /// </summary>
    [ServiceExport(typeof(IChatSettingUtilityService), typeof(IAiCoreUtilityService))]
    public class ChatSettingUtilityService : AiCoreUtilityService, IChatSettingUtilityService
    {
        public ChatSettingUtilityService(AiCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        /// <summary>
        /// Gets the first chat setting ordered by ID
        /// </summary>
        [LogBefore("get first chat setting")]
        public async Task<ChatSettingModel> GetFirstAsync(CancellationToken cancellationToken = default)
        {
            var entity = await Db.Set<GAIChatSetting>()
                .AsNoTracking()
                .OrderBy(s => s.Id)
                .FirstOrDefaultAsync(cancellationToken);

            if (entity is null)
                return null;

            var model = entity.ToModel();
            // The memory belongs to the signed-in account, not to the setting, so every setting
            // read in the same context gets the same memory.
            model.UserMemory = await BuildUserMemoryAsync(cancellationToken);
            return model;
        }

        /// <summary>
        /// Gets all chat settings ordered by ID
        /// </summary>
        [LogBefore("get all chat settings")]
        public async Task<List<ChatSettingModel>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            var entities = await Db.Set<GAIChatSetting>()
                .AsNoTracking()
                .OrderBy(s => s.Id)
                .ToListAsync(cancellationToken);

            // Memory is loaded once, and the same model instance is attached to every returned
            // setting.
            var userMemory = await BuildUserMemoryAsync(cancellationToken);
            return entities.Select(e =>
            {
                var model = e.ToModel();
                model.UserMemory = userMemory;
                return model;
            }).ToList();
        }

        /// <summary>
        /// Gets a chat setting by ID
        /// </summary>
        [LogBefore("get chat setting #{id}")]
        public async Task<ChatSettingModel> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        {
            var entity = await Db.Set<GAIChatSetting>()
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

            if (entity is null)
                return null;

            var model = entity.ToModel();
            // Only this read builds the instructions, which needs two setting lookups and a
            // resource read.
            model.FixedMessage = BuildFixedMessage(entity);
            model.UserMemory = await BuildUserMemoryAsync(cancellationToken);
            return model;
        }

        /// <summary>
        /// Creates a new chat setting
        /// </summary>
        [LogBefore("create chat setting")]
        public async Task<ChatSettingModel> CreateAsync(ChatSettingModel model, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(model);

            var entity = model.ToEntity();
            // Zeroing the key makes EF add the row as new whatever Id the caller sent, so the
            // database assigns the key and the returned model carries it.
            entity.Id = 0; // Ensure new entity is created

            Db.Set<GAIChatSetting>().Add(entity);
            await Db.SaveChangesAsync(cancellationToken);

            return entity.ToModel();
        }

        /// <summary>
        /// Updates an existing chat setting
        /// </summary>
        [LogBefore("update chat setting #{id}")]
        public async Task<ChatSettingModel> UpdateAsync(int id, ChatSettingModel model, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(model);

            // The entity is loaded with tracking so that SaveChangesAsync picks up the property
            // changes made by UpdateEntity.
            var entity = await Db.Set<GAIChatSetting>()
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

            // A missing id returns null rather than throwing, so the caller can report that
            // nothing was found.
            if (entity is null)
                return null;

            model.UpdateEntity(entity);

            await Db.SaveChangesAsync(cancellationToken);

            return entity.ToModel();
        }

        /// <summary>
        /// Deletes a chat setting
        /// </summary>
        [LogBefore("delete chat setting #{id}")]
        public async Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default)
        {
            var entity = await Db.Set<GAIChatSetting>()
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

            if (entity is null)
                return false;

            Db.Set<GAIChatSetting>().Remove(entity);
            await Db.SaveChangesAsync(cancellationToken);

            return true;
        }

        private async Task<ChatSettingUserMemoryModel> BuildUserMemoryAsync(CancellationToken cancellationToken)
        {
            var account = AccountContext.Current;
            // Uses the account's own Id when it is positive. Otherwise, for a proxy account, it
            // falls back to the Id of the non-proxy account behind it. A proxy with Id 0 over an
            // account with Id 42 reads memory for 42; no account, or no positive Id, gives 0.
            var accountId = account?.Id > 0
                ? account.Id
                : account?.IsProxy == true && account.NonProxyAccount?.Id > 0
                    ? account.NonProxyAccount.Id
                    : 0;

            // With accountId 0 the query is skipped and Memory is null. Otherwise Memory is null
            // when the account has no row or its stored memory is null.
            var memory = accountId > 0
                ? await Db.Set<GAIChatUserSetting>()
                    .AsNoTracking()
                    .Where(s => s.AccountId == accountId)
                    .Select(s => s.Memory)
                    .FirstOrDefaultAsync(cancellationToken)
                : null;

            return new ChatSettingUserMemoryModel
            {
                AccountId = accountId,
                Memory = memory
            };
        }

        private string BuildFixedMessage(GAIChatSetting setting)
        {
            if (setting is null)
            {
                throw new ArgumentNullException(nameof(setting), "Chat settings cannot be null");
            }

            string startingDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault);
            string endingDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault);
            // The two stored values are joined with "-" into one range string. The result is used
            // as a two-element array, with the start at index 0 and the end at index 1.
            DateTime[] dateTimes = Utils.GetFiscalYearRange(startingDate + "-" + endingDate);

            // Placeholders are replaced by ordinal match: {fyRange} becomes "yyyy-MM-dd to
            // yyyy-MM-dd", {today} becomes the current UTC date, and the database-query and
            // workspace-access section placeholders are removed. Because today comes from UTC, it
            // can differ from the user's local date near midnight.
            string fixedMessage = ChatToolBase.ReadMarkdownResource("SystemMessageGeneralTemplate")
                .Replace("{fyRange}", dateTimes[0].ToString("yyyy-MM-dd") + " to " + dateTimes[1].ToString("yyyy-MM-dd"), StringComparison.Ordinal)
                .Replace("{today}", DateTime.UtcNow.ToString("yyyy-MM-dd"), StringComparison.Ordinal)
                .Replace("{DatabaseQueryToolSection}", string.Empty, StringComparison.Ordinal)
                .Replace("{WorkspaceAccessSection}", string.Empty, StringComparison.Ordinal);

            return fixedMessage;
        }
    }
}

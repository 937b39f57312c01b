/*
 * Reads and writes chat setting rows through the shared Db context, converting them with ToModel,
 * ToEntity and UpdateEntity. Every read method attaches a user-memory object built for the current
 * account. Only GetByIdAsync also fills FixedMessage from a markdown template. Reads use
 * no-tracking queries, while update and delete load tracked entities so SaveChangesAsync sees the
 * change or removal.
 */
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Converters.M2E;
using Attain.Module.AI.Core.Tools;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Utility;

[ServiceExport(typeof(IChatSettingUtilityService), typeof(IAiCoreUtilityService))]
public class ChatSettingUtilityService(AiCoreDependencies coreDependencies) : AiCoreUtilityService(coreDependencies), IChatSettingUtilityService
{
	[LogBefore("get first chat setting")]
	public async Task<ChatSettingModel?> GetFirstAsync(CancellationToken cancellationToken = default)
	{
		// Ordering by Id makes the first setting the row with the lowest Id, not whatever order
		// the store returns.
		var entity = await Db.Set<Storage.GAIChatSetting>()
			.AsNoTracking()
			.OrderBy(s => s.Id)
			.FirstOrDefaultAsync(cancellationToken);

		if (entity is null)
			return null;

		var model = entity.ToModel();
		var settingUserMemory = await BuildUserMemoryAsync(cancellationToken);
		model.UserMemory = settingUserMemory;

		return model;
	}

	[LogBefore("get all chat settings")]
	public async Task<List<ChatSettingModel>> GetAllAsync(CancellationToken cancellationToken = default)
	{
		var entities = await Db.Set<Storage.GAIChatSetting>()
			.AsNoTracking()
			.OrderBy(s => s.Id)
			.ToListAsync(cancellationToken);

		// Memory is looked up once, and the same instance is assigned to every model, so changing
		// UserMemory on one returned model changes it on all of them.
		var userMemory = await BuildUserMemoryAsync(cancellationToken);

		return entities
			.Select(e =>
			{
				var model = e.ToModel();
				model.UserMemory = userMemory;
				return model;
			})
			.ToList();
	}

	[LogBefore("get chat setting #{id}")]
	public async Task<ChatSettingModel?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
	{
		var entity = await Db.Set<Storage.GAIChatSetting>()
			.AsNoTracking()
			.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

		if (entity is null)
			return null;

		// FixedMessage is set only here; the other read methods leave it as ToModel produced it.
		var model = entity.ToModel();

		model!.FixedMessage = BuildFixedMessage(entity);

		var settingUserMemory = await BuildUserMemoryAsync(cancellationToken);
		model.UserMemory = settingUserMemory;

		return model;
	}

	[LogBefore("create chat setting")]
	public async Task<ChatSettingModel> CreateAsync(ChatSettingModel model, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(model);

		var entity = model.ToEntity();
		// Clearing the key makes EF Core treat it as unset, so a caller-supplied Id does not
		// select or collide with an existing row.
		entity.Id = 0;

		Db.Set<Storage.GAIChatSetting>().Add(entity);
		await Db.SaveChangesAsync(cancellationToken);

		return entity.ToModel()!;
	}

	[LogBefore("update chat setting #{id}")]
	public async Task<ChatSettingModel?> UpdateAsync(int id, ChatSettingModel model, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(model);

		// Unlike the reads, this query is tracked, so the property changes made by UpdateEntity
		// are detected and written by SaveChangesAsync.
		var entity = await Db.Set<Storage.GAIChatSetting>()
			.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

		if (entity is null)
			return null;

		model.UpdateEntity(entity);
		await Db.SaveChangesAsync(cancellationToken);

		return entity.ToModel()!;
	}

	[LogBefore("delete chat setting #{id}")]
	public async Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default)
	{
		var entity = await Db.Set<Storage.GAIChatSetting>()
			.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

		if (entity is null)
			return false;

		Db.Set<Storage.GAIChatSetting>().Remove(entity);
		await Db.SaveChangesAsync(cancellationToken);

		return true;
	}

	private async Task<ChatSettingUserMemoryModel> BuildUserMemoryAsync(CancellationToken cancellationToken)
	{
		// Uses the current account's Id when it is positive, otherwise the non-proxy account's Id
		// for a proxy session, otherwise 0. For example, a proxy with Id 0 whose
		// NonProxyAccount.Id is 42 yields 42.
		var accountId = AccountContext.Current?.Id is > 0
			? AccountContext.Current.Id
			: AccountContext.Current is { IsProxy: true, NonProxyAccount.Id: > 0 }
				? AccountContext.Current.NonProxyAccount.Id
				: 0;

		string? memory = null;
		// With no usable account the query is skipped, leaving AccountId 0 and Memory null. An
		// account without a user-setting row also gets null Memory.
		if (accountId > 0)
		{
			memory = await Db.Set<Storage.GAIChatUserSetting>()
				.AsNoTracking()
				.Where(s => s.AccountId == accountId)
				.Select(s => s.Memory)
				.FirstOrDefaultAsync(cancellationToken);
		}

		return new ChatSettingUserMemoryModel
		{
			AccountId = accountId,
			Memory = memory
		};
	}

	private string BuildFixedMessage(Storage.GAIChatSetting setting)
	{
		if (setting is null)
			throw new ArgumentNullException(nameof(setting), "Chat settings cannot be null");

		// The two stored values are joined with a hyphen and passed to GetFiscalYearRange, whose
		// first and second entries become the start and end dates in the template.
		var fiscalYearStart = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault);
		var fiscalYearEnd = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault);
		var fyRange = Attain.Core.Contract.Misc.Utils.GetFiscalYearRange($"{fiscalYearStart}-{fiscalYearEnd}");

		// Placeholders are replaced by exact ordinal match. {today} takes the UTC date, and the
		// two section placeholders are blanked out.
		return ChatToolBase.ReadMarkdownResource("SystemMessageGeneralTemplate")
			.Replace("{fyRange}", $"{fyRange[0]:yyyy-MM-dd} to {fyRange[1]:yyyy-MM-dd}", StringComparison.Ordinal)
			.Replace("{today}", $"{DateTime.UtcNow:yyyy-MM-dd}", StringComparison.Ordinal)
			.Replace("{DatabaseQueryToolSection}", string.Empty, StringComparison.Ordinal)
			.Replace("{WorkspaceAccessSection}", string.Empty, StringComparison.Ordinal);
	}
}

/*
 * Keeps one free-text memory value per account in a user-setting row found by AccountId. Update,
 * append and clear load that row tracked and save it, and update and append create the row when it
 * is missing. Get reads it without tracking. Write methods return the stored text, with an empty
 * string in place of null.
 */
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text;

namespace Attain.Module.AI.Core.Utility;

[ServiceExport(typeof(IChatUserSettingsUtilityService), typeof(IAiCoreUtilityService), DependencyScope.Self)]
public class ChatUserSettingsUtilityService(AiCoreDependencies coreDependencies) : AiCoreUtilityService(coreDependencies), IChatUserSettingsUtilityService
{
	[LogBefore("update memory for account #{accountId}")]
	public async Task<string> UpdateMemoryAsync(int accountId, string? memory, CancellationToken cancellationToken = default)
	{
		// A null memory stays null after the null-conditional Trim, so the stored value can be
		// reset to null while the method returns an empty string.
		var setting = await Db.Set<GAIChatUserSetting>().FirstOrDefaultAsync(s => s.AccountId == accountId, cancellationToken);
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
		return setting.Memory ?? string.Empty;
	}

	[LogBefore("append memory for account #{accountId}")]
	public async Task<string> AppendMemoryAsync(int accountId, string? memory, CancellationToken cancellationToken = default)
	{
		var setting = await Db.Set<GAIChatUserSetting>().FirstOrDefaultAsync(s => s.AccountId == accountId, cancellationToken);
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
			// The existing text is followed by a line break before the new text, so "a  " plus "
			// b" gives "a", a newline, then "b". A blank addition still leaves the trailing line
			// break, and blank old and new text give an empty string.
			var builder = new StringBuilder();

			if (!string.IsNullOrWhiteSpace(setting.Memory))
			{
				builder.AppendLine(setting.Memory!.TrimEnd()); // preserve existing with trailing trimmed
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

	[LogBefore("clear memory for account #{accountId}")]
	public async Task<string> ClearMemoryAsync(int accountId, CancellationToken cancellationToken = default)
	{
		var setting = await Db.Set<GAIChatUserSetting>().FirstOrDefaultAsync(s => s.AccountId == accountId, cancellationToken);
		// No row is created for an unknown account, and a cleared memory is stored as an empty
		// string rather than null.
		if (setting is not null)
		{
			setting.Memory = string.Empty;
			await Db.SaveChangesAsync(cancellationToken);
		}

		return string.Empty;
	}

	[LogBefore("get memory for account #{accountId}")]
	public async Task<string?> GetMemoryAsync(int accountId, CancellationToken cancellationToken = default)
	{
		// Returns null both when the account has no row and when its Memory is null.
		return await Db.Set<GAIChatUserSetting>()
			.AsNoTracking()
			.Where(s => s.AccountId == accountId)
			.Select(s => s.Memory)
			.FirstOrDefaultAsync(cancellationToken);
	}
}

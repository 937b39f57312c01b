using System.Threading;
using System.Threading.Tasks;
using Attain.Core.Contract;

namespace Attain.Module.AI.Core.Utility
{
	/// <summary>
	/// Service for managing per-user chat settings in the AI module.
	/// </summary>
	public interface IChatUserSettingsUtilityService : IAiCoreUtilityService, IServiceWithCache
	{
		/// <summary>Updates the chat memory for the specified account.</summary>
		Task<string> UpdateMemoryAsync(int accountId, string memory, CancellationToken cancellationToken = default);

		/// <summary>Appends information to the chat memory for the specified account.</summary>
		Task<string> AppendMemoryAsync(int accountId, string memory, CancellationToken cancellationToken = default);

		/// <summary>Clears the chat memory for the specified account.</summary>
		Task<string> ClearMemoryAsync(int accountId, CancellationToken cancellationToken = default);

		/// <summary>Gets the chat memory configuration for the specified account.</summary>
		Task<string> GetMemoryAsync(int accountId, CancellationToken cancellationToken = default);
	}
}

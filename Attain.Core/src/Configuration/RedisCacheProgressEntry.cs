/*
 * Holds one job's progress fields as written to, or read back from, its Redis hash.
 */
namespace Attain.Core.Configuration
{
	public class RedisCacheProgressEntry
	{
		public int Progress = 0;
		public string? Type = null;
		public string? Message = null;
		public object? Data = null;
	}
}

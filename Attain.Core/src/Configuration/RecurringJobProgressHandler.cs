/*
 * Records recurring-job progress: each update is written to the log and, when a Redis connection
 * is registered, merged into a Redis hash keyed "<instance>:jobs:<jobId>". UpdateProgress and
 * Update each read the current hash back into a RedisCacheProgressEntry, change only their own
 * fields and push the whole entry again, so a progress value and a message do not wipe each other.
 * The job id comes from an Update of type "jobId"; earlier updates are stored under "(unknown)".
 * EnsureWorkerAccountContext separately sets an administrator account context and a request
 * context for jobs that run outside a request.
 */
using Attain.Contract;
using Attain.Contract.Configuration;
using Attain.Contract.Models;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Attain.Core.Configuration
{
	[Export(typeof(IRecurringJobProgressHandler))]
	public class RecurringJobProgressHandler : IRecurringJobProgressHandler
	{
		/// <summary>
		/// Key for every stored update until an Update of type "jobId" replaces it.
		/// </summary>
		private string JobId { get; set; } = "(unknown)";

		private readonly Attain.Contract.Logging.ILog Log;
		private readonly IConnectionMultiplexer? _redis;
		private readonly IServiceProvider _serviceProvider;
		private readonly string _keyPrefix;
		private bool _ensured = false;

		public IServiceProvider ServiceProvider => _serviceProvider;

		public RecurringJobProgressHandler(Attain.Contract.Logging.ILog log, IServiceProvider serviceProvider
			, AttainSettings attainSettings)
		{
			Log = log;
			//Redis is registered only with an Attain:Redis section; without it the progress is only logged.
			_redis = serviceProvider.GetService<IConnectionMultiplexer>();
			_serviceProvider = serviceProvider;
			// Keys are grouped per instance, e.g. Instance "site1" and job "42" give
			// "site1:jobs:42".
			_keyPrefix = $"{attainSettings.Instance}:jobs:";
		}

		private string GetPrefixedKey(string key)
		{
			return _keyPrefix + key;
		}

		public void UpdateProgress(int progress)
		{
			Log.Info($"Recurring job progress: {progress}% ({JobId})");
			string key = JobId;
			// With no Redis or no existing hash a fresh entry is used, so Type, Message and Data
			// are pushed as empty values.
			if (!TryGetCachedJobProgress(key, out RedisCacheProgressEntry? entry)) entry = new RedisCacheProgressEntry();

			entry!.Progress = progress;

			Push(key, entry);
		}

		public void Update(string type, string message, object? data = null)
		{
			if (type == "jobId")
			{
				// A non-string data value sets the id to "(invalid)", and later updates go under
				// that key.
				JobId = data as string ?? "(invalid)";
			}

			Log.Info($"Recurring job update - ID: {JobId}, Type: {type}, Message: {message}, Data: {data}");
			string key = JobId;
			if (!TryGetCachedJobProgress(key, out RedisCacheProgressEntry? entry)) { entry = new RedisCacheProgressEntry(); }

			entry!.Type = type;
			entry!.Message = message;
			entry!.Data = data;

			Push(key, entry);
		}

		public void Push(string key, RedisCacheProgressEntry item)
		{
			// Without Redis, Push and the reads in TryGetCachedJobProgress do nothing, leaving
			// only the log line.
			if (_redis == null) return;
			var now = DateTime.UtcNow;
			var db = _redis.GetDatabase();
			// Null Type or Message is stored as the text "(null)" and reads back as that string,
			// not as null.
			var hashEntries = new HashEntry[]
			{
				new HashEntry("Progress", JsonConvert.SerializeObject(item.Progress)),
				new HashEntry("Type", item.Type ?? "(null)"),
				new HashEntry("Message", item.Message ?? "(null)"),
				new HashEntry("Data", JsonConvert.SerializeObject(item.Data)),
				new HashEntry("UpdatedAt", now.ToString("yyyy-MM-ddTHH:mm:ssZ"))
			};
			db.HashSet(GetPrefixedKey(key), hashEntries);
			// When.NotExists sets StartedAt only on the first push for a key, while UpdatedAt is
			// overwritten on every push.
			db.HashSet(GetPrefixedKey(key), "StartedAt", now.ToString("yyyy-MM-ddTHH:mm:ssZ"), When.NotExists);
		}

		public bool TryGetCachedJobProgress(string key, out RedisCacheProgressEntry? entry)
		{
			if (_redis == null)
			{
				entry = null;
				return false;
			}
			var db = _redis.GetDatabase();
			var hashEntries = db.HashGetAll(GetPrefixedKey(key));
			if (hashEntries.Length == 0)
			{
				entry = null;
				return false;
			}
			var item = new RedisCacheProgressEntry();
			foreach (var kvp in hashEntries)
			{
				switch ((string)kvp.Name!)
				{
					case "Progress":
						// A stored progress of 40 is the JSON text "40"; a null value falls back
						// to "-1" and reads as -1.
						item.Progress = JsonConvert.DeserializeObject<int>((string)kvp.Value ?? "-1");
						break;
					case "Type":
						item.Type = kvp.Value;
						break;
					case "Message":
						item.Message = kvp.Value;
						break;
					case "Data":
						// Deserializing to object does not restore the original type: an object
						// pushed as Data comes back as a JSON token or primitive.
						item.Data = JsonConvert.DeserializeObject<object>(kvp.Value!);
						break;
				}
			}
			entry = item;
			return true;
		}

		/// <summary>
		/// In the interactive app the core host enters the request scope up front; a background recurring job does not,
		/// so the database-backed account context must be resolved on the job's behalf. Idempotent: does nothing when
		/// already resolved.
		/// </summary>
		public void EnsureWorkerAccountContext(Type jobType)
		{
			// Per handler instance, the contexts are set at most once.
			if (_ensured) return;
			Sfx.SetResolver(_serviceProvider);

			//Elevated context (administrator) for a system job: it files notifications on behalf of other users.
			var adminAccount = _serviceProvider.GetRequiredService<AttainDbContext>().Set<CORAccount>()
				.Include(x => x.Ind).ThenInclude(i => i.Status)
				.Where(x => x.RoleId == 1)
				.OrderBy(x => x.Id)
				.FirstOrDefault() ?? throw new InvalidDataException("No administrator account found in the storage to run the job on its behalf.");

			// The account chosen above is the one with RoleId 1 and the lowest Id, with Ind and
			// its Status loaded because IndividualActive reads Ind.Status.Open; IndividualId falls
			// back to 0 when there is no individual.
			var accountContextService = _serviceProvider.GetRequiredService<IAccountContextService>();
			accountContextService.Set(new AccountContextModel
			{
				Id = adminAccount.Id,
				Title = adminAccount.Login,
				ShortTitle = adminAccount.Login,
				Name = adminAccount.Login,
				IndividualId = adminAccount.IndId ?? 0,
				IndividualFirstName = adminAccount.Ind?.FirstName ?? adminAccount.Login,
				IndividualActive = adminAccount.IndId.HasValue && adminAccount.Ind.Status.Open,
				RoleId = adminAccount.RoleId,
				UniqueId = adminAccount.UniqueId,
			});

			string version = "8.0.1065";
			string agent = jobType.FullName ?? jobType.Name;
			// The user agent names the job's type (full name, else short name), and each setup
			// gets a new CorrelationId.
			accountContextService.SetRequestContext(new RequestContextModel
			{
				RemoteHostAddress = "127.0.0.1",
				RemoteHostUserAgent = $"AttainJob/{version} ({agent})",
				RequestHostUrl = "/".IsDefaultOrGetAppSettingString("SiteLink"),
				CorrelationId = Guid.NewGuid()
			});

			// Set only after both contexts are in place, so a failed administrator lookup leaves
			// the next call free to retry.
			_ensured = true;
		}
	}
}

/*
 * Saves and fetches documents by Guid through a RaptorDB client that is built anew on each call
 * from a semicolon-separated connection setting, and every call is timed and logged. A transport
 * failure is recorded in a static map keyed by the connection string. For FailureMemory after
 * that, every instance using the same store fails at once with DocumentStoreException and does not
 * contact the server. Any exchange that completes clears the record. Both client creation and the
 * clock are replaceable properties.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using RaptorDB;
using RaptorDB.Common;

namespace Attain.Core.Utility
{
	/// <summary>
	/// Adds documents to and gets documents from the document store.
	/// </summary>
	[ServiceExport(typeof(IDocumentStoreUtilityService), typeof(IUtilityService))]
	public class DocumentStoreUtilityService : UtilityService, IDocumentStoreUtilityService, IServiceWithCache
	{
		/// <summary>
		/// UnavailableMessage covers transport failures and the fast-fail path, while
		/// NotStoredMessage is used only when the server answers Save with false.
		/// </summary>
		internal const string UnavailableMessage = "The attachment storage is not available at the moment. Please try again later or contact the administrator.";
		internal const string NotStoredMessage = "The attachment storage did not save the file. Please try again later or contact the administrator.";

		private readonly string _raptorCfg;

		/// <summary>How long after a failure the document store (<see cref="_raptorCfg"/>) is not even tried again.</summary>
		internal static readonly TimeSpan FailureMemory = TimeSpan.FromSeconds(30);

		// The transport failure of each document store (_raptorCfg) that failed last, with until when it is remembered and
		// the exception message: while it is within FailureMemory every new call fails again, on the spot, with the same
		// DocumentStoreException the normal failure path gives.
		// Only the actual exchange (Save / Fetch) is remembered, never a server answer (like Save returning false).
		private static readonly ConcurrentDictionary<string, (DateTime Until, string Message)> _failures = new();

		// for testing purpose only
		internal Func<DateTime> Now { get; set; } = () => DateTime.UtcNow;

		public DocumentStoreUtilityService(
			CoreDependencies coreDependencies,
			AttainSettings attainSettings)
			: base(coreDependencies)
		{
			ArgumentNullException.ThrowIfNull(attainSettings);
			// When the setting is null, a built-in default connection string is used.
			_raptorCfg = attainSettings.RaptorDbConnectionString ?? "localhost;90;admin;admin";

			// With this default, each Add or Get builds its own client.
			ClientFactory = CreateClient;
		}

		// test seam: tests can put a document store here that refuses or times out.
		internal Func<IRaptorDB> ClientFactory { get; set; }

		private IRaptorDB CreateClient()
		{
			// [host];[port];[user];[password];[mode] – mode optional
			string[] cfg = _raptorCfg.Split(';');
			// The fifth segment is optional, so with only four segments ParseMode receives null.
			AuthMode mode = ClientAuth.ParseMode(cfg.Length > 4 ? cfg[4] : null);
			// The segments are not validated here. Fewer than four segments or a non-numeric port
			// throws at this point, and because ClientFactory is called inside the try around Save
			// and Fetch, such errors are remembered as transport failures too.
			return new RaptorDBClient(cfg[0], int.Parse(cfg[1]), cfg[2], cfg[3], mode);
		}

		/// <summary>
		/// Adds a document to the document store.
		/// </summary>
		public bool Add<TDocument>(Guid id, TDocument document) where TDocument : class
		{
			Log.Info($"Requested adding a new document '{id}' to the document store.");

			Stopwatch sw = Stopwatch.StartNew();
			try
			{
				// The fast-fail exception is thrown outside the inner try, so it is not recorded
				// again and never extends the failure window.
				ThrowIfRecentlyFailed(id, "adding");

				bool result;
				try
				{
					result = ClientFactory().Save<TDocument>(id, document);
				}
				catch (Exception ex)
				{
					throw Unavailable(ex, id, "adding");
				}
				// The record is cleared as soon as the exchange completes, even when Save then
				// returns false.
				_failures.TryRemove(_raptorCfg, out _); // back alive : no longer remember it failed

				if (!result) // the server answered, but did not store it : an error of its own, not a transport failure
				{
					Log.Error($"The document store did not store the document '{id}' (the server answered without an error, but did not save it).");
					throw new DocumentStoreException(NotStoredMessage);
				}
				// The method only ever returns true, because a false answer throws instead.
				return true;
			}
			finally
			{
				sw.Stop();
				// The finally block runs on every path, including the fast-fail one, so timing is
				// logged for rejected calls too.
				Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
			}
		}

		/// <summary>
		/// Gets a document from the document store.
		/// </summary>
		public TDocument Get<TDocument>(Guid id) where TDocument : class
		{
			Log.Info($"Requested a document from the document store '{id}'.");

			Stopwatch sw = Stopwatch.StartNew();
			try
			{
				ThrowIfRecentlyFailed(id, "fetching");

				TDocument result;
				try
				{
					// The fetched value is returned exactly as the client gives it, with no check
					// here.
					result = ClientFactory().Fetch<TDocument>(id);
				}
				catch (Exception ex)
				{
					throw Unavailable(ex, id, "fetching");
				}
				_failures.TryRemove(_raptorCfg, out _); // back alive : no longer remember it failed

				return result;
			}
			finally
			{
				sw.Stop();
				Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
			}
		}

		/// <summary>
		/// When the document store failed within <see cref="FailureMemory"/>, fails again with this service's own
		/// <see cref="DocumentStoreException"/> (same UnavailableMessage) without attempting the exchange again.
		/// Only a warning is logged for this: the original failure already logged the error.
		/// </summary>
		private void ThrowIfRecentlyFailed(Guid id, string action)
		{
			// Example: a failure at 10:00:00 sets Until to 10:00:30. A call at 10:00:29 throws,
			// but at 10:00:30 Until > Now() is false, so the exchange is tried again. Expired
			// entries are not removed here; they stay until a success or a new failure overwrites
			// them.
			if (_failures.TryGetValue(_raptorCfg, out (DateTime Until, string Message) f) && f.Until > Now())
			{
				Log.Warning($"Not {action} the document '{id}' : the document store failed less than {FailureMemory.TotalSeconds:0} seconds ago ({f.Message}).");
				throw new DocumentStoreException(UnavailableMessage);
			}
		}

		/// <summary>
		/// Remembers the failure, logs it and wraps it in a <see cref="DocumentStoreException"/>.
		/// </summary>
		private DocumentStoreException Unavailable(Exception ex, Guid id, string action)
		{
			// Each new failure overwrites the previous entry, so when failures happen at the same
			// time, the last write wins.
			_failures[_raptorCfg] = (Now().Add(FailureMemory), ex.Message);
			Log.Error(ex, "{0}", $"Error {action} the document '{id}', Message: '{ex.Message}', StackTrace={ex.StackTrace}");
			// The original exception becomes the inner exception, whereas the fast-fail path
			// throws one with no inner exception.
			return new DocumentStoreException(UnavailableMessage, ex);
		}

		// for testing purpose only : the failure memory is static and shared between runs
		internal static void ResetFailureMemory() => _failures.Clear();
	}
}

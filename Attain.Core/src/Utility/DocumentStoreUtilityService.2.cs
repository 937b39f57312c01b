/*
 * Saves and fetches documents by Guid in a RaptorDB server whose address comes from a
 * semicolon-separated connection string in the settings. Each Add or Get builds a fresh client
 * through the RDB property, times the store call with a Stopwatch and reports the elapsed time
 * through TraceApi. Failures in building the client or in the store call are logged and swallowed,
 * so callers get false or null instead of an exception.
 */
using System.Diagnostics;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.DependencyInjection;
using NCrontab.Signed;
using RaptorDB;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IDocumentStoreUtilityService),
	typeof(IUtilityService))]
public class DocumentStoreUtilityService : UtilityService, IDocumentStoreUtilityService
{
	private readonly string _raptorCfg;

	public DocumentStoreUtilityService(CoreDependencies coreDependencies, AttainSettings attainSettings)
		: base(coreDependencies)
	{
		ArgumentNullException.ThrowIfNull(attainSettings, nameof(attainSettings));
        // The fallback applies only when the setting is null; an empty string is kept and later
        // makes RDB log an error and return null.
        _raptorCfg = attainSettings.RaptorDbConnectionString ?? "localhost;90;admin;admin";
    }

    /// <summary>
    /// Every access constructs a new client; nothing is cached between calls.
    /// </summary>
    private RaptorDBClient RDB
    {
        get
        {
            try
            {
                // Needs at least four parts: host, numeric port, then two credentials, with extra
                // parts ignored; too few parts throw IndexOutOfRangeException and a bad port
                // throws FormatException, both caught below.
                var cfg = _raptorCfg.Split(';');
                return new RaptorDBClient(cfg[0], int.Parse(cfg[1]), cfg[2], cfg[3]);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error initializing RaptorDBClient, Message: '{ex.Message}', StackTrace={ex.StackTrace}");
                return null;
            }
        }
    }

	/// <summary>
	///     Add a document to a database.
	/// </summary>
	/// <typeparam name="TDocument">Type of the document model.</typeparam>
	/// <param name="id">Document's id.</param>
	/// <param name="document">Document's content.</param>
	/// <returns>True if the document was added, otherwise false.</returns>
	public bool Add<TDocument>(Guid id, TDocument document)
		where TDocument : class
	{
		Log.Info($"Requested adding a new document '{id}' to the document store.");

		var stopWatch = new Stopwatch();
		stopWatch.Start();

		var result = false;

		try
		{
			// A null client short-circuits the call to null, which ?? turns into false.
			result = RDB?.Save(id, document) ?? false;
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"Error adding the document '{id}', Message: '{ex.Message}', StackTrace={ex.StackTrace}");
		}

		stopWatch.Stop();
		// Runs whether or not the save succeeded, so failed calls are timed too.
		Log.TraceApi(GetType().Name, Utils.GetMethodName(), stopWatch.Elapsed);

		return result;
	}

	/// <summary>
	///     Get a document by an id.
	/// </summary>
	/// <typeparam name="TDocument">Type of the document model.</typeparam>
	/// <param name="id">Document's id.</param>
	/// <returns>Document model, if found, otherwise null.</returns>
	public TDocument? Get<TDocument>(Guid id)
		where TDocument : class
	{
		Log.Info($"Requested a document from the document store '{id}'.");

		var stopWatch = new Stopwatch();
		stopWatch.Start();

		TDocument? document = null;
		try
		{
			// A null client leaves document null, the same result a failed fetch gives.
			document = RDB?.Fetch<TDocument>(id);
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"Error fetching the document '{id}', Message: '{ex.Message}', StackTrace={ex.StackTrace}");
		}

		stopWatch.Stop();
		Log.TraceApi(GetType().Name, Utils.GetMethodName(), stopWatch.Elapsed);

		return document;
	}
}

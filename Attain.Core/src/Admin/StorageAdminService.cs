/*
 * Runs every registered storage seeder on request and streams their console output to the caller's
 * progress handler. Console.Out and Console.Error are replaced once per process with writers that
 * forward to the capture held in an AsyncLocal, falling back to the original console. SeedAsync
 * sets that capture, runs the seeders on a pool thread and restores the previous capture
 * afterwards. The capture cuts the characters into lines and reports each line as an info message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin
{
	[ServiceFilter]
	[ServiceExport(typeof(IStorageAdminService), typeof(IAdminService), DependencyScope.Scoped)]
	public class StorageAdminService : AdminService, IStorageAdminService
	{
		private readonly IEnumerable<Lazy<IStorageSeeder>> _seeders;
		private readonly IServiceProvider _serviceProvider;

		public StorageAdminService(
			CoreDependencies coreDependencies,
			IEnumerable<Lazy<IStorageSeeder>> seeders,
			IServiceProvider serviceProvider)
			: base(coreDependencies)
		{
			_seeders = seeders;
			_serviceProvider = serviceProvider;
		}

		[LogBefore("seed storage")]
		public async Task SeedAsync(IProgressHandler progress, CancellationToken cancellationToken)
		{
			ArgumentNullException.ThrowIfNull(progress);

			// Without SiteSettingsEnabled, the caller gets an error message through progress and
			// nothing runs; no exception is thrown.
			if (!AccountContext.Service.HasFeature((int)FeatureType.SiteSettingsEnabled))
			{
				await progress.ReportProgressAsync("error", "Unauthorized", null);
				return;
			}

			EnsureConsoleRouted();
			// Saved so that an outer capture on the same async flow is put back in the finally.
			var previousCapture = CurrentCapture.Value;
			// Disposed after the finally has run, which reports any unfinished last line.
			using var capture = new ProgressTextWriter(progress);
			try
			{
				CurrentCapture.Value = capture;

				// Task.Run carries the current AsyncLocal values, so console writes made by the
				// seeders reach this call's capture.
				await Task.Run(() =>
				{
					// AttainDbContext seeders run first; OrderBy is stable, so the others keep
					// their registration order.
					var seeders = _seeders
						.Select(s => s.Value)
						.OrderBy(s => s.StorageContextType == typeof(AttainDbContext) ? 0 : 1)
						.ToArray();
					var failed = new List<string>();

					foreach (var seeder in seeders)
					{
						cancellationToken.ThrowIfCancellationRequested();

						WriteConsole.Info($"Seeding '{seeder.StorageContextType.Name}' via '{seeder.GetType().Name}'...");
						try
						{
							// A failure to resolve the context is caught below and counted as a
							// failure of that seeder.
							var storageContext = (StorageContext)_serviceProvider.GetRequiredService(seeder.StorageContextType);
							seeder.Seed(storageContext);
						}
						catch (Exception e)
						{
							// One failing seeder doesn't stop the rest; all failures are reported
							// together in one exception after the loop.
							WriteConsole.Error($"Seeder '{seeder.GetType().Name}' FAILED: {e.GetBaseException().Message}");
							failed.Add(seeder.GetType().Name);
						}
					}

					if (failed.Count > 0)
					{
						throw new InvalidOperationException($"Seeding failed for: {string.Join(", ", failed)}. See the log above for details.");
					}
				}, cancellationToken);
			}
			finally
			{
				CurrentCapture.Value = previousCapture;
			}
		}

		private static readonly AsyncLocal<TextWriter> CurrentCapture = new AsyncLocal<TextWriter>();
		private static readonly object ConsoleRouteSync = new object();
		/// <summary>
		/// Guarded by ConsoleRouteSync, so the console is wrapped only once rather than once per
		/// call.
		/// </summary>
		private static bool _consoleRouted;

		private static void EnsureConsoleRouted()
		{
			lock (ConsoleRouteSync)
			{
				if (_consoleRouted)
				{
					return;
				}

				Console.SetOut(new RoutingTextWriter(Console.Out));
				Console.SetError(new RoutingTextWriter(Console.Error));
				_consoleRouted = true;
			}
		}

		private sealed class RoutingTextWriter : TextWriter
		{
			private readonly TextWriter _fallback;

			public RoutingTextWriter(TextWriter fallback)
			{
				_fallback = fallback;
			}

			/// <summary>
			/// Writes go to the capture of the current async flow, or to the original writer when
			/// none is set.
			/// </summary>
			private TextWriter Target => CurrentCapture.Value ?? _fallback;

			public override Encoding Encoding => _fallback.Encoding;

			public override void Write(char value) => Target.Write(value);

			public override void Write(string value) => Target.Write(value);

			public override void WriteLine(string value) => Target.WriteLine(value);

			public override void Flush() => Target.Flush();
		}

		private sealed class ProgressTextWriter : TextWriter
		{
			private readonly IProgressHandler _progress;
			private readonly StringBuilder _buffer = new StringBuilder();
			private readonly object _sync = new object();

			public ProgressTextWriter(IProgressHandler progress)
			{
				_progress = progress;
			}

			public override Encoding Encoding => Encoding.UTF8;

			/// <summary>
			/// A newline ends a line and '\r' is dropped, so "\r\n" yields a single line.
			/// </summary>
			public override void Write(char value)
			{
				string line = null;
				lock (_sync)
				{
					if (value == '\n')
					{
						line = _buffer.ToString();
						_buffer.Clear();
					}
					else if (value != '\r')
					{
						_buffer.Append(value);
					}
				}

				if (line != null)
				{
					// Emitted outside the lock, so the blocking progress call doesn't hold it.
					Emit(line);
				}
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					string tail = null;
					lock (_sync)
					{
						if (_buffer.Length > 0)
						{
							tail = _buffer.ToString();
							_buffer.Clear();
						}
					}

					if (tail != null)
					{
						Emit(tail);
					}
				}

				base.Dispose(disposing);
			}

			private void Emit(string line)
			{
				if (string.IsNullOrEmpty(line))
				{
					return;
				}

				// Blocks on the async report because TextWriter.Write is synchronous.
				_progress.ReportProgressAsync("info", line, null).GetAwaiter().GetResult();
			}
		}
	}
}

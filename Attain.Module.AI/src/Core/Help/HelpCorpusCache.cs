/*
 * Serves help indexes per product version from memory, without locking while an entry was checked
 * under 30 seconds ago. Past that, callers queue on one gate shared by all versions, fetch the
 * source stamp, and either renew the entry's check time or load and index the corpus again. After
 * each rebuild the dictionary is trimmed, oldest-checked first, sparing the pinned version.
 */
namespace Attain.Module.AI.Core.Help;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Attain.Module.Help.Contract.Reading;

/// <summary>
/// Per-version cache of the loaded help corpus, with source stamp invalidation.
/// </summary>
/// <remarks>
/// <para>
/// Within <see cref="StampCheckInterval"/> a read is memory-only and serves the cached
/// <see cref="HelpIndex"/>. After that, the version's latest source stamp is fetched: if it is
/// unchanged the cached index is kept and only its check time is renewed. Only a stamp miss does real
/// work — load and index — replacing just that version's entry; other versions stay warm.
/// </para>
/// </remarks>
[Export(typeof(IHelpCorpusCache), DependencyScope.Singleton)]
public sealed class HelpCorpusCache : IHelpCorpusCache
{
  /// <summary>
  /// Bounds how often a hit rechecks the source. Within the window a read serves the cached
  /// <see cref="HelpIndex"/> without even re-querying the stamp.
  /// </summary>
  public static readonly TimeSpan StampCheckInterval = TimeSpan.FromSeconds(30);

  private const int MaxVersions = 6;

  /// <summary>
  /// Keys are trimmed versions compared case-insensitively, so differently cased spellings of one
  /// version share a single entry.
  /// </summary>
  private readonly ConcurrentDictionary<string, Entry> _entries = new(StringComparer.OrdinalIgnoreCase);
  /// <summary>
  /// One permit for all versions: stamp checks and rebuilds run one at a time, even for different
  /// versions.
  /// </summary>
  private readonly SemaphoreSlim _gate = new(1, 1);

  /// <summary>
  /// Initializes a new instance reading the clock from <see cref="DateTime.UtcNow"/>.
  /// </summary>
  public HelpCorpusCache()
    : this(() => DateTime.UtcNow)
  {
  }

  /// <summary>
  /// Initializes a new instance with an injectable clock, so the stamp-check window is testable.
  /// </summary>
  /// <param name="now">Returns the current time.</param>
  internal HelpCorpusCache(Func<DateTime> now) => _now = now ?? throw new ArgumentNullException(nameof(now));

  private readonly Func<DateTime> _now;

  private sealed record Entry(HelpIndex Index, DateTime CheckedAt);

  /// <inheritdoc />
  public async Task<HelpIndex> GetAsync(IHelpReader reader, string productVersion, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(reader);

    // Trimming lets " 7.5 " and "7.5" reach the same entry.
    string version = productVersion.Trim();

    // Inside the check window the entry is served without a database round trip at all.
    if (_entries.TryGetValue(version, out Entry? fresh) && ((_now()) - fresh.CheckedAt) < StampCheckInterval)
      return fresh.Index;

    // Awaited outside the try, so a wait cancelled before the permit is taken skips the Release in
    // finally.
    await _gate.WaitAsync(cancellationToken);
    try
    {
      // Another caller may have rebuilt while this one waited on the gate.
      if (_entries.TryGetValue(version, out Entry? current) && ((_now()) - current.CheckedAt) < StampCheckInterval)
        return current.Index;

      string latestStamp = await reader.GetStampAsync(cancellationToken);

      // Beyond the window but still the same source: keep the index, renew only the check time.
      // No corpus query is issued.
      if (current is not null && string.Equals(current.Index.Stamp, latestStamp, StringComparison.Ordinal))
      {
        // A new record from with replaces the old one and restarts the 30-second window.
        _entries[version] = current with { CheckedAt = _now() };
        return current.Index;
      }

      // Source changed (or never indexed): swap just this version's corpus.
      HelpIndex built = HelpIndex.Build(await reader.GetCorpusAsync(version, cancellationToken));
      // The new entry gets the current time, so it is the newest one and comes last in the
      // eviction order.
      _entries[version] = new Entry(built, _now());

      // Bound the dictionary by evicting the least recently checked versions.
      // The <c>7.5.1112</c> entry is pinned and never evicted.
      List<string> overflow = _entries
        .Where(e => !string.Equals(e.Key, "7.5.1112", StringComparison.OrdinalIgnoreCase))
        .OrderBy(e => e.Value.CheckedAt)
        .Take(Math.Max(0, _entries.Count - MaxVersions))
        .Select(e => e.Key)
        .ToList();

      foreach (string stale in overflow)
        _entries.TryRemove(stale, out _);

      return built;
    }
    finally
    {
      // Runs even when the reader throws, so the gate is released and any earlier entry for the
      // version stays.
      _gate.Release();
    }
  }
}

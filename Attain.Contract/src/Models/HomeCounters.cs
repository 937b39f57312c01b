/*
 * Holds a running Clock, a queue of timing entries, and a set of sum and tile results. Clock
 * starts when the object is created, and Timings is a ConcurrentQueue, so entries can be added
 * from several threads at once.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Attain.Contract.Dtos;

namespace Attain.Contract.Models;

public class HomeCounters
{
    /// <summary>
    /// Lists timings slowest first as name=elapsedms@+start[thread], adding " ERR " and the text
    /// when Error is set; for example ("sums", 12, 40, 7, null) gives "sums=40ms@+12[7]", and an
    /// empty queue gives an empty string.
    /// </summary>
    public string FormatTimings()
        => string.Join(", ",
            Timings.OrderByDescending(t => t.ElapsedMs).Select(t =>
                $"{t.Name}={t.ElapsedMs}ms@+{t.StartedAtMs}[{t.ThreadId}]{(t.Error != null ? " ERR " + t.Error : "")}"));

    public Stopwatch Clock { get; } = Stopwatch.StartNew();

    public ConcurrentQueue<HomeCounterTiming> Timings { get; } = new ConcurrentQueue<HomeCounterTiming>();

    public SqlAchSumDto sumsMy { get; set; }

    public SqlAchSumDto sumsMyManager { get; set; }

    public SqlAchSumDto sumsMyDirectReports { get; set; }

    public SqlAchSumDto sumsMyAllReports { get; set; }

    public SqlAchSumDto sumsAllTFY { get; set; }

    public ICollection<HomeCategoryTileModel> latestAchs { get; set; }

    public ICollection<HomeCategoryTileModel> latestNotes { get; set; }

    public SqlAchSumBasicDto sumMyBasicTFY { get; set; }

    public SqlAchSumBasicDto sumManBasicTFY { get; set; }

    public SqlAchSumBasicDto sumDirBasicTFY { get; set; }

    public SqlAchSumBasicDto sumRepBasicTFY { get; set; }

    public SqlAchSumBasicDto sumAllBasicTFY { get; set; }

    public SqlAchSumBasicDto sumDirOpenTFY { get; set; }

    public SqlIndSumDto sumIndMy { get; set; }

    public SqlIndSumDto sumIndMyDirectReports { get; set; }

    public SqlIndSumDto sumIndMyAllReports { get; set; }
}

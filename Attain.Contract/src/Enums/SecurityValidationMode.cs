/*
 * Off is 0, followed by two runs of five modes with matching windows: Data at 1–5 and Counters at
 * 6–10. Each Counters value is its Data twin plus 5, so the 15-second window is 3 for Data and 8
 * for Counters.
 */
namespace Attain.Contract.Enums;

public enum SecurityValidationMode
{
    Off = 0,
    DataEachChange = 1,
    DataMultipleChangesIn5Seconds = 2,
    DataMultipleChangesIn15Seconds = 3,
    DataMultipleChangesIn30Seconds = 4,
    DataMultipleChangesIn60Seconds = 5,
    CountersEachChange = 6,
    CountersMultipleChangesIn5Seconds = 7,
    CountersMultipleChangesIn15Seconds = 8,
    CountersMultipleChangesIn30Seconds = 9,
    CountersMultipleChangesIn60Seconds = 10
}

/*
 * Defines HeaderMode and the ICsvLine contract, exposing a line's headers, values, raw text and
 * index, with lookup by column name or position.
 */
namespace Attain.Core.Contract.Csv {
  public enum HeaderMode {
    HeaderPresent,
    HeaderAbsent
  }
  public interface ICsvLine {
    string[] Headers { get; }
    string[] Values { get; }
    string Raw { get; }
    int Index { get; }
    int ColumnCount { get; }
    bool HasColumn(string name);
    string this[string name] { get; }
    string this[int index] { get; }
  }
}

/*
 * Turns a method's arguments into one compact JSON object for tracing, keyed by parameter name,
 * and returns null when there is nothing to write or anything throws. Serialize passes each
 * argument to WriteParam. WriteParam tries a scalar write, then a size or type note, then string
 * truncation, and last a recursive walk of dictionaries, sequences and public properties. The walk
 * writes into its own buffer under depth, item and byte limits, and a breach drops that argument
 * and leaves a marker. Notes are gathered per object and written as a trailing "__meta" object,
 * showing what was cut or hidden without the values.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace Attain.Core.Contract.Configuration {
  public static class TraceParamsSerializer {
    /// <summary>
    /// Matched case-insensitively as substrings of parameter, property and dictionary-key names, so
    /// "accessToken" or "ClientSecret" are treated as sensitive.
    /// </summary>
    private static readonly string[] SensitiveNameFragments = new[] { "password", "passwd", "secret", "token", "apikey", "credential" };
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> PropertyCache = new();
    private const int MaxStringLength = 256;
    private const int MaxComplexValueBytes = 65536;
    private const int MaxCollectionItems = 128;
    private const int MaxDepth = 8;
    /// <summary>
    /// Thrown deep in the recursion and caught only in SerializeComplexValue, so a breach anywhere
    /// discards the whole argument.
    /// </summary>
    private sealed class BudgetExceededException : Exception { }
    private sealed class ItemsExceededException : Exception { }
    /// <summary>
    /// Removed means the name was sensitive and nothing was written; NotScalar means the value
    /// needs the further steps.
    /// </summary>
    private enum TryWriteResult { Written, Removed, NotScalar }

    public static string Serialize(MethodInfo method, object[] args) {
      try {
        var parameters = method?.GetParameters();
        // Null is returned when the method is null, has no parameters, or no arguments were given.
        if (parameters == null || parameters.Length == 0 || args == null || args.Length == 0) return null;
        using var stream = new MemoryStream(256);
        using var writer = new Utf8JsonWriter(stream);
        writer.WriteStartObject();
        var meta = new List<(string Name, string Text)>();
        var written = 0;
        // Stops at the shorter of the two arrays, so extra arguments or parameters are ignored.
        for (var i = 0; i < parameters.Length && i < args.Length; i++) {
          // Cancellation tokens are skipped and not counted; if they are the only parameters, the
          // result is null.
          if (parameters[i].ParameterType == typeof(CancellationToken)) continue;
          written++;
          WriteParam(writer, parameters[i].Name ?? $"arg{i}", args[i], meta);
        }
        if (written == 0) return null;
        WriteMeta(writer, meta);
        writer.WriteEndObject();
        writer.Flush();
        // GetBuffer with the stream length reads the written bytes without copying the array.
        return Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
      } catch { return null; }
    }

    /// <summary>
    /// Example: a 300-character string for "note" becomes "note" holding its first 256 characters,
    /// plus "note":"length:300" in "__meta".
    /// </summary>
    private static void WriteParam(Utf8JsonWriter writer, string name, object value, List<(string Name, string Text)> meta) {
      // Expression objects are captured as text.
      if (value is Expression expression) value = expression.ToString();

      var result = TryWriteScalar(writer, name, value);
      if (result != TryWriteResult.NotScalar) {
        if (result == TryWriteResult.Removed) meta.Add((name, "removed"));
        return;
      }
      // Annotated values get only a "__meta" entry and no property of their own.
      if (TryAnnotateUnserializable(value, out var annotation)) { meta.Add((name, annotation)); return; }

      // Only strings longer than 256 characters reach here, since shorter ones were written as
      // scalars.
      if (value is string s) {
        writer.WriteString(name, s[..MaxStringLength]);
        meta.Add((name, $"length:{s.Length}"));
        return;
      }

      var complex = SerializeComplexValue(value);
      // When the walk fails, the property is left out entirely and only its marker is recorded.
      if (complex.Text != null) {
        writer.WritePropertyName(name);
        // The text was produced by a Utf8JsonWriter in SerializeComplexValue, so input validation
        // is skipped.
        writer.WriteRawValue(complex.Text, skipInputValidation: true);
      }
      if (complex.Marker != null) meta.Add((name, complex.Marker));
    }

    private static TryWriteResult TryWriteScalar(Utf8JsonWriter writer, string name, object value) {
      // The name check runs before the value is examined, so even a null value under a sensitive
      // name is dropped.
      if (IsSensitive(name)) return TryWriteResult.Removed;
      switch (value) {
        case null: writer.WriteNull(name); return TryWriteResult.Written;
        case string s when s.Length <= MaxStringLength: writer.WriteString(name, s); return TryWriteResult.Written;
        case bool b: writer.WriteBoolean(name, b); return TryWriteResult.Written;
        // Smaller integral types are widened to long; ulong has its own case because values above
        // long.MaxValue do not fit in long.
        case byte: case sbyte: case short: case ushort: case int: case uint: case long: writer.WriteNumber(name, Convert.ToInt64(value)); return TryWriteResult.Written;
        case ulong ul: writer.WriteNumber(name, ul); return TryWriteResult.Written;
        case float f: writer.WriteNumber(name, f); return TryWriteResult.Written;
        case double d: writer.WriteNumber(name, d); return TryWriteResult.Written;
        case decimal m: writer.WriteNumber(name, m); return TryWriteResult.Written;
        case Guid guid: writer.WriteString(name, guid); return TryWriteResult.Written;
        case DateTime dt: writer.WriteString(name, dt); return TryWriteResult.Written;
        case DateTimeOffset dto: writer.WriteString(name, dto); return TryWriteResult.Written;
        // These are written through ToString; an enum, for example, gives its member name rather
        // than its number.
        case DateOnly or TimeOnly or TimeSpan or Enum or Uri or char: writer.WriteString(name, value.ToString()); return TryWriteResult.Written;
        default: return TryWriteResult.NotScalar;
      }
    }

    /// <summary>
    /// Byte buffers report only their length, while streams, delegates and form-file types report
    /// only a type label.
    /// </summary>
    private static bool TryAnnotateUnserializable(object value, out string annotation) {
      if (value is byte[] bytes) { annotation = $"size:{bytes.Length}"; return true; }
      if (value is Memory<byte> memory1) { annotation = $"size:{memory1.Length}"; return true; }
      if (value is ReadOnlyMemory<byte> memory2) { annotation = $"size:{memory2.Length}"; return true; }
      if (value is Stream or Delegate) { annotation = "type:" + TypeLabel(value.GetType()); return true; }
      var type = value.GetType();
      if (type.Name.Contains("FormFile")) { annotation = "type:" + TypeLabel(type); return true; }
      // Only collections exposing Count are rejected up front; other sequences are counted while
      // written, in WriteNestedValue.
      if (value is ICollection collection && collection.Count > MaxCollectionItems) { annotation = $"items:{collection.Count}"; return true; }
      annotation = string.Empty;
      return false;
    }

    private static (string Text, string Marker) SerializeComplexValue(object value) {
      using var stream = new MemoryStream(512);
      using var writer = new Utf8JsonWriter(stream);
      try {
        // Reference equality tracks object identity, so distinct objects whose Equals says equal
        // are not mistaken for a cycle.
        WriteNestedValue(writer, value, depth: 1, visited: new HashSet<object>(System.Collections.Generic.ReferenceEqualityComparer.Instance));
        writer.Flush();
      }
      catch (ItemsExceededException) { return (null, $"items:>{MaxCollectionItems}"); }
      catch (BudgetExceededException) { return (null, $"length:>{MaxComplexValueBytes}"); }
      catch { return (null, "failed"); }
      return (Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length), null);
    }

    private static void WriteNestedValue(Utf8JsonWriter writer, object value, int depth, HashSet<object> visited) {
      // Checked on entry to each value, so the output can exceed 65536 bytes by the size of the
      // last value written.
      if (writer.BytesCommitted + writer.BytesPending > MaxComplexValueBytes) throw new BudgetExceededException();
      // Values deeper than 8 levels, or already on the current path, become null. This returns
      // before the try, so the finally cannot remove an ancestor's entry.
      if (depth > MaxDepth || !visited.Add(value)) { writer.WriteNullValue(); return; }
      try {
        // Dictionaries are tested first because every IDictionary is also IEnumerable.
        if (value is IDictionary dictionary) {
          writer.WriteStartObject();
          var meta = new List<(string Name, string Text)>();
          // A null key is written as "(null)"; keys go through the same sensitivity check as
          // property names.
          foreach (DictionaryEntry entry in dictionary) WriteNestedProperty(writer, entry.Key?.ToString() ?? "(null)", entry.Value, meta, depth, visited);
          WriteMeta(writer, meta);
          writer.WriteEndObject();
        }
        else if (value is IEnumerable enumerable) {
          writer.WriteStartArray();
          var written = 0;
          foreach (var item in enumerable) {
            // The 129th item throws, which drops the entire argument with the marker "items:>128".
            if (++written > MaxCollectionItems) throw new ItemsExceededException();
            WriteNestedItem(writer, item, depth, visited);
          }
          writer.WriteEndArray();
        }
        else {
          writer.WriteStartObject();
          var meta = new List<(string Name, string Text)>();
          foreach (var property in GetProperties(value.GetType())) {
            object propValue;
            try { propValue = property.GetValue(value); }
            catch { meta.Add((property.Name, "failed")); continue; }
            // Null properties are omitted, while null dictionary values are written as null.
            if (propValue == null) continue;
            WriteNestedProperty(writer, property.Name, propValue, meta, depth, visited);
          }
          WriteMeta(writer, meta);
          writer.WriteEndObject();
        }
      }
      finally { visited.Remove(value); }
    }

    /// <summary>
    /// Follows the same order as WriteParam, but recurses inline, so a limit breach propagates up
    /// to SerializeComplexValue.
    /// </summary>
    private static void WriteNestedProperty(Utf8JsonWriter writer, string name, object value, List<(string Name, string Text)> meta, int depth, HashSet<object> visited) {
      if (value is Expression expression) value = expression.ToString();
      var result = TryWriteScalar(writer, name, value);
      if (result != TryWriteResult.NotScalar) {
        if (result == TryWriteResult.Removed) meta.Add((name, "removed"));
        return;
      }
      if (TryAnnotateUnserializable(value, out var annotation)) { meta.Add((name, annotation)); return; }
      if (value is string s) {
        writer.WriteString(name, s[..MaxStringLength]);
        meta.Add((name, $"length:{s.Length}"));
        return;
      }
      writer.WritePropertyName(name);
      WriteNestedValue(writer, value, depth + 1, visited);
    }

    /// <summary>
    /// Array items have no name, so they get no sensitivity check and no "__meta" note. Long
    /// strings are cut silently, and byte buffers, streams and similar values become null.
    /// </summary>
    private static void WriteNestedItem(Utf8JsonWriter writer, object item, int depth, HashSet<object> visited) {
      if (item is Expression expression) item = expression.ToString();
      switch (item) {
        case null: writer.WriteNullValue(); break;
        case string s: writer.WriteStringValue(s.Length <= MaxStringLength ? s : s[..MaxStringLength]); break;
        case bool b: writer.WriteBooleanValue(b); break;
        case byte: case sbyte: case short: case ushort: case int: case uint: case long: writer.WriteNumberValue(Convert.ToInt64(item)); break;
        case ulong ul: writer.WriteNumberValue(ul); break;
        case float f: writer.WriteNumberValue(f); break;
        case double d: writer.WriteNumberValue(d); break;
        case decimal m: writer.WriteNumberValue(m); break;
        case Guid guid: writer.WriteStringValue(guid); break;
        case DateTime dt: writer.WriteStringValue(dt); break;
        case DateTimeOffset dto: writer.WriteStringValue(dto); break;
        case DateOnly or TimeOnly or TimeSpan or Enum or Uri or char: writer.WriteStringValue(item.ToString()); break;
        default:
          if (TryAnnotateUnserializable(item, out _)) writer.WriteNullValue();
          else WriteNestedValue(writer, item, depth + 1, visited);
          break;
      }
    }

    /// <summary>
    /// Written after the object's other properties, and only when at least one note exists.
    /// </summary>
    private static void WriteMeta(Utf8JsonWriter writer, List<(string Name, string Text)> meta) {
      if (meta.Count == 0) return;
      writer.WritePropertyName("__meta");
      writer.WriteStartObject();
      foreach (var (name, text) in meta) writer.WriteString(name, text);
      writer.WriteEndObject();
    }

    private static bool IsSensitive(string name) => SensitiveNameFragments.Any(fragment => name.Contains(fragment, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Example: List&lt;int&gt; has type name "List`1", which gives "List&lt;Int32&gt;".
    /// </summary>
    private static string TypeLabel(Type type) => type.IsGenericType ? $"{type.Name[..type.Name.IndexOf('`')]}<{string.Join(",", type.GetGenericArguments().Select(t => t.Name))}>" : type.Name;

    /// <summary>
    /// Built once per type and cached. It keeps readable public instance properties that take no
    /// index and have no JsonIgnoreAttribute.
    /// </summary>
    private static PropertyInfo[] GetProperties(Type type) => PropertyCache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<JsonIgnoreAttribute>() == null).ToArray());
  }
}

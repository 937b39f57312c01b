/*
 * Writes CSV text as a header row followed by data rows, each written by WriteLine with the header
 * count as the column count. WriteToText gathers the same output into a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Attain.Core.Contract.Csv
{
    public static class CsvWriter
    {
        public static void Write(TextWriter writer, string[] headers, IEnumerable<string[]> lines, char separator = ',')
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            if (headers == null)
                throw new ArgumentNullException(nameof(headers));
            if (lines == null)
                throw new ArgumentNullException(nameof(lines));
            // The header length fixes every row's width: with three headers, ["a"] is written as
            // "a,," and fields past the third are dropped.
            var numColumns = headers.Length;
            WriteLine(writer, headers, numColumns, separator);
            foreach (var item in lines)
            {
                WriteLine(writer, item, numColumns, separator);
            }
        }

        public static string WriteToText(string[] headers, IEnumerable<string[]> lines, char separator = ',')
        {
            using var writer = new StringWriter();
            Write(writer, headers, lines, separator);
            return writer.ToString();
        }

        // MUST escape when value contains separator (e.g. ','), ''' or '\n'
        private static void WriteLine(TextWriter writer, string[] data, int columnCount, char separator)
        {
            // A value containing a double quote is wrapped in quotes with each quote doubled, so
            // He said "hi" becomes "He said ""hi"""; otherwise the value is quoted unchanged only
            // when it contains the separator, an apostrophe or a newline.
            var specials = new[] { separator, '\'', '\n' };
            for (var i = 0; i < columnCount; i++)
            {
                if (i > 0)
                {
                    writer.Write(separator);
                }

                if (i < data.Length)
                {
                    bool quote = false;
                    var v = data[i];
                    if (v.Contains("\""))
                    {
                        quote = true;
                        v = v.Replace("\"", "\"\"");
                    }
                    else if (v.IndexOfAny(specials) >= 0)
                    {
                        quote = true;
                    }

                    if (quote)
                    {
                        writer.Write('"');
                    }

                    writer.Write(v);

                    if (quote)
                    {
                        writer.Write('"');
                    }
                }
            }

            // Each row ends with the writer's NewLine sequence.
            writer.WriteLine();
        }
    }
}

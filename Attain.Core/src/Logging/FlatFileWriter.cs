/*
 * Appends timestamped lines to text files, serialising writers per file path with in-process lock
 * objects and echoing each line to the console when the process is interactive. Append is the
 * entry point and never lets an exception escape: a failed write is redirected into a daily
 * exception file under DataDirectory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Attain.Core.Logging;

public class FlatFileWriter
{
    static object _syncLog = new object();
    /// <summary>
    /// One lock object per exact path string, added on first use and never removed; the same file
    /// spelled two different ways gets two separate locks.
    /// </summary>
    static Dictionary<string, object> _locks = new Dictionary<string, object>();

    public static string DataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory")?.ToString()
                                         ?? AppDomain.CurrentDomain.BaseDirectory;

    public static void Append(string logFile, string message)
    {
        if (string.IsNullOrWhiteSpace(logFile))
        {
            return;
        }

        try
        {
            AppendToFile(logFile, message);
        }
        catch (Exception ex)
        {
            try
            {
                // If this fallback write fails too, the empty catch drops both the exception and
                // the original message.
                AppendToFile(DataDirectory + "\\SYSExceptions-" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt",
                    $"Exception: {ex.GetType()} '{ex.Message}', {message}");
            }
            catch
            {
            }
        }
    }

    static void AppendToFile(string logFile, string message)
    {
        lock (AquireLock(logFile))
        {
            using var stream = new StreamWriter(new FileStream(logFile, FileMode.OpenOrCreate, FileAccess.Write));
            // OpenOrCreate creates a missing file but keeps existing content, so seeking to the
            // end turns the write into an append.
            stream.BaseStream.Seek(0, SeekOrigin.End);

            // Produces a line like "[yyyy-MM-dd HH:mm:ss#T12] message", where 12 is the writing
            // thread's managed id.
            var line = new StringBuilder("[");
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            line.Append($"#T{System.Threading.Thread.CurrentThread.ManagedThreadId}] ");
            line.Append(message);

            if (Environment.UserInteractive)
            {
                Console.WriteLine(line);
            }

            stream.WriteLine(line.ToString());
            stream.Flush();
            stream.Close();
        }
    }

    static object AquireLock(string id)
    {
        lock (_syncLog)
        {
            if (_locks.ContainsKey(id))
            {
                return _locks[id];
            }
            else
            {
                object toLock = new object();

                _locks.Add(id, toLock);
                return toLock;
            }
        }
    }
}

/*
 * Writes log lines to the console as a colored four-letter tag followed by ": " and the message in
 * the previous color. Every method follows the same steps under one shared lock: save the color,
 * write the tag, restore the color, write the message.
 */
namespace System
{
    public static class WriteConsole
    {
        /// <summary>
        /// Shared by all methods so that one call's tag, color change and message are not
        /// interleaved with another call made through this class.
        /// </summary>
        private static readonly object sync = new object();

        public static void Info(string info)
        {
            lock (sync)
            {
                var color = Console.ForegroundColor;

                Console.ForegroundColor = ConsoleColor.DarkGreen;
                Console.Out.Write("info");

                Console.ForegroundColor = color;
                Console.Out.WriteLine(": " + info);
            }
        }

        public static void Warn(string warn)
        {
            lock (sync)
            {
                var color = Console.ForegroundColor;

                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Out.Write("warn");

                Console.ForegroundColor = color;
                Console.Out.WriteLine(": " + warn);
            }
        }

        /// <summary>
        /// Unlike the other methods, both the tag and the message go to standard error instead of
        /// standard output.
        /// </summary>
        public static void Error(string error)
        {
            lock (sync)
            {
                var color = Console.ForegroundColor;

                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.Write("fail");

                Console.ForegroundColor = color;
                Console.Error.WriteLine(": " + error);
            }
        }

        /// <summary>
        /// Despite the parameter name, the message is written to standard output under a time tag.
        /// </summary>
        public static void Time(string error)
        {
            lock (sync)
            {
                var color = Console.ForegroundColor;

                Console.ForegroundColor = ConsoleColor.DarkYellow;
                Console.Out.Write("time");

                Console.ForegroundColor = color;
                Console.Out.WriteLine(": " + error);
            }
        }

        public static void Debug(string debug)
        {
            lock (sync)
            {
                var color = Console.ForegroundColor;

                Console.ForegroundColor = ConsoleColor.DarkCyan;
                Console.Out.Write("dbug");

                Console.ForegroundColor = color;
                Console.Out.WriteLine(": " + debug);
            }
        }
    }
}

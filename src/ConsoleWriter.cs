/*
 * Formats log lines with a timestamp and, for WriteLine, a coloured type label, then prints them
 * to the console. Both write methods use the same day, month, hour and minute timestamp.
 */
using System;

namespace Zone_Fix
{
    internal class ConsoleWriter
    {
        /// <summary>
        /// Message is a composite format string filled from Arguments, so literal braces in it must
        /// be doubled or string.Format throws. The colour set here stays on the console after the
        /// call returns.
        /// </summary>
        public void WriteLine(WriteType Type, bool NewLine, string Message, params object[] Arguments)
        {
            string Text = string.Format(Message, Arguments);
            string Line = string.Format("[{0}] ({1}) {2}", DateTime.Now.ToString("dd:MM || HH:mm"), WriteName(Type), Text);

            Console.ForegroundColor = WriteColor(Type);
            Console.WriteLine(Line);

            if (NewLine)
                Console.WriteLine();
        }

        public void WriteBlank(bool NewLine, string Message, params object[] Arguments)
        {
            string Text = string.Format(Message, Arguments);
            string Line = string.Format("[{0}] {1}", DateTime.Now.ToString("dd:MM || HH:mm"), Text);

            // No type label is written; this fixed colour is what sets these lines apart from
            // WriteLine output.
            Console.ForegroundColor = ConsoleColor.DarkCyan;
            Console.WriteLine(Line);

            if (NewLine)
                Console.WriteLine();
        }

        /// <summary>
        /// Values outside the three named members, such as a cast integer, fall to white here and
        /// to "Unknown" in WriteName.
        /// </summary>
        private ConsoleColor WriteColor(WriteType Type)
        {
            switch (Type)
            {
                case WriteType.Information:
                    return ConsoleColor.Green;
                case WriteType.Debug:
                    return ConsoleColor.Magenta;
                case WriteType.Error:
                    return ConsoleColor.Red;
                default:
                    return ConsoleColor.White;
            }
        }

        private string WriteName(WriteType Type)
        {
            switch (Type)
            {
                case WriteType.Information:
                    return "Info";
                case WriteType.Debug:
                    return "Debug";
                case WriteType.Error:
                    return "Error";
                default:
                    return "Unknown";
            }
        }
    }
}

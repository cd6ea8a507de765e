using System;
using System.Diagnostics;
using System.IO;
using Console = System.Console;

namespace Archimedes
{
    public static class Logger
    {
        private static Stream _stream;

        public static void SetLogOut(Stream stream)
        {
            _stream = stream;
        }

#if DEBUG
        [Conditional("DEBUG")]
#endif
        public static void WriteLine(string output)
        {
            if (_stream != null)
                new StreamWriter(_stream) { AutoFlush = true }.WriteLine(output);
            else
                Console.WriteLine(output);
        }

    }
}

using System;
using System.IO;

namespace WDTeenyInstaller.Helpers
{
    // Appends lines to the local log file, from any thread.
    public class Logger
    {
        private readonly object _lock = new object();

        private readonly string _path;

        public Logger(string path)
        {
            _path = path;
        }

        public void Event(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(_path, message + Environment.NewLine);
            }
        }
    }
}

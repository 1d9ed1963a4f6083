/*
 * Process-wide singleton holding one random user id per run and a Logger writing to
 * WDTeenyInstaller.log in the temp folder.
 */
using System;
using System.IO;
using WDTeenyInstaller.Helpers;

namespace WDTeenyInstaller.Model
{
    public class Global
    {
        public static Global Instance { get; } = new Global();

        public Guid UserGuid { get; } = Guid.NewGuid();

        public Logger Logger { get; } = new Logger(Path.Combine(Path.GetTempPath(), "WDTeenyInstaller.log"));
    }
}

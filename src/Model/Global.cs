using System;
using System.IO;
using WDTeenyInstaller.Helpers;

namespace WDTeenyInstaller.Model
{
    public class Global
    {
        // Instance.

        static readonly Global instance = new Global();

        public static Global Instance
        {
            get { return instance; }
        }

        // Properties.

        public Guid UserGuid { get; } = Guid.NewGuid();

        public Logger Logger { get; } = new Logger(Path.Combine(Path.GetTempPath(), "WDTeenyInstaller.log"));
    }
}

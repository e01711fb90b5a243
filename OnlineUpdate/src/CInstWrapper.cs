/*
 * Finds the product's running processes and its shared data folder. ProductProcesses is used by
 * getEllelorIsRunning here and by Installation.LaeuftNochIrgendEtwas, which leaves out its own
 * process. MDTsExistsAndRuns checks one further process name by itself. getDataPath creates the
 * folder on each call, so callers can write into it at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OnlineUpdate;

namespace DotNETAllgemein
{
    public static class CInstWrapper
    {
        //-------------------------------------------------------------
        //  Datenverzeichnis des Produkts, wird bei Bedarf angelegt.
        //-------------------------------------------------------------
        public static string getDataPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ellelor Programmsysteme GmbH", "isbcad");
            Directory.CreateDirectory(path);
            return path;
        }

        //-------------------------------------------------------------
        //  True, solange eines der Programme läuft, der Aufrufer eingeschlossen.
        //-------------------------------------------------------------
        public static bool getEllelorIsRunning()
        {
            return ProductProcesses().Any();
        }

        internal static Process[] ProductProcesses()
        {
            // GetProcessesByName takes a name without its extension, so the extension of each of
            // the three names is cut off first; the processes found for all three names are joined
            // into one array.
            return new[] { Constants.ZeichenprogrammName, Constants.P10Name, Constants.LauncherName }
                .SelectMany(name => Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)))
                .ToArray();
        }
    }

    public static class MDTs
    {
        public static bool MDTsExistsAndRuns()
        {
            return Process.GetProcessesByName("MDTs").Length > 0;
        }
    }
}

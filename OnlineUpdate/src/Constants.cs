/*
 * Holds the shared names used across the update programs: the mutex and pipe names, executable and
 * library names, data file names, the registry value name, and the three update-info URIs. The
 * URIs are built from the Tools name helpers when the type is first used.
 */
using System;

namespace OnlineUpdate
{
    public static class Constants
    {
        public const string strMutexNameOnlineUpdate = "ELLELOR -isb cad- OnlineUpdate";
        public const string strServerPipeName        = @"-isb cad- UpdateServicePipe";
        /// <summary>
        /// Used by Tools.ReadUpdateInfoWithMutex and WriteUpdateInfoWithMutex so that only one
        /// process accesses the local update info file at a time.
        /// </summary>
        public const string strMutexNameUpdateInfo   = @"ELLELOR -isb cad- UpdateInfo-File";

        public const string OnlineFolderName = "files";
        /// <summary>
        /// Tools.UpdateAvailable combines this with the temp path and TempFolderName to find the
        /// downloaded update description.
        /// </summary>
        public const string LocalUpdateFile = "UpdateInfo.xml";
        public const string UpdaterName    = @"-isb cad- UpdateInstaller.exe";
        public const string DownloaderName = @"-isb cad- UpdateDownloader.exe";
        public const string CheckerName    = @"-isb cad- UpdateCheck.exe";
        //
        public const string ZeichenprogrammName = @"Zeichenprogramm.exe";
        public const string P10Name = @"P10.exe";
        public const string LauncherName = @"Launcher.exe";

        public const string UbsFileName = @"isbAktualisierungu.ubs";
        /// <summary>
        /// Holds the UpdateMode value as an integer in the product's HKLM key.
        /// </summary>
        public const string RegKeyName = "UpdateMode";

        /// <summary>
        /// Both data files live in the folder CInstWrapper.getDataPath returns. The wait-time file
        /// holds one date line, and the marker file holds a version line followed by a revision
        /// line.
        /// </summary>
        public const string strUpdateWaitTimeFileName = "updWaitTime.dat";
        public const string strUpdateMarkerFileName = "updMarker.dat";

        public static string TempFolderName = "isbcad" + 34.ToString() + "Sale~Update~";
        /// <summary>
        /// These are static initializers and are evaluated when the type initializes. Each URI
        /// appends the lowercase file name from Tools.UpdateFileName for its update type.
        /// </summary>
        public static Uri UriUpdateFileRelease = new Uri(  @"https://www.updates.example/onlineupdate/" + Tools.UpdateFileNameRelease());
        public static Uri UriUpdateFileBeta = new Uri(     @"https://www.updates.example/onlineupdate/" + Tools.UpdateFileNameBeta());
        public static Uri UriUpdateFileTest = new Uri(     @"https://www.updates.example/onlineupdate/" + Tools.UpdateFileNameTest());

    }
}

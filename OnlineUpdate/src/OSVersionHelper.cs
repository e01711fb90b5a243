using Microsoft.Win32;

namespace OSHelperUtils
{
    public static class OSVersionHelper
    {
        /// <summary>
        /// True on a server OS: Windows writes Client, Server or Server Core as InstallationType.
        /// </summary>
        public static bool IsWindowsServer
        {
            get
            {
                string type = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", null) as string;
                return type != null && type.StartsWith("Server");
            }
        }
    }
}

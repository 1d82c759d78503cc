/*
 * Supplies the program's folders: its per-user app data folder, the folder it runs from, and a
 * helper that creates the former.
 */
using System;
using System.IO;

namespace Wellarex.Utils
{
    /// <summary>
    /// There is no Windows registry here: the app data folder is &lt;ApplicationData&gt;/Wellarex.
    /// </summary>
    class RegistryReader
    {
        public static string getWellarexAppDataDir()
        {
            // DoNotVerify gives the path even when the ApplicationData folder does not exist yet;
            // ensureAppDataFolder creates the Wellarex folder and any missing parents.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Wellarex");
        }
    }

    class RegistryWriter
    {
        public static string getAssemblyFolderLocation()
        {
            return AppContext.BaseDirectory;
        }
    }

    class RegistryUtils
    {
        public static void ensureAppDataFolder()
        {
            Directory.CreateDirectory(RegistryReader.getWellarexAppDataDir());
        }
    }
}

/*
 * Holds two small helpers: a file copy that overwrites an existing target, and the description of
 * the running .NET runtime.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Wellarex.Utils
{
    class FileUtils
    {
        public static void copyFile(string sourcePath, string destinationPath)
        {
            File.Copy(sourcePath, destinationPath, true);
        }
    }

    class DotNetVersion
    {
        public static string GetDotNetVersion45Plus()
        {
            return RuntimeInformation.FrameworkDescription;
        }
    }
}

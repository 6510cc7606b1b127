/*
 * Provides the native library name, a path helper that swaps the alternate directory separator for
 * the platform's own (empty on null or empty input), and one shared 8K StringBuilder that native
 * calls write their string output into.
 */
using System;
using System.IO;
using System.Text;

namespace UpdateCore
{
    public static class DllBase
    {
        public const string dllName = "kiss_update_core";

        public static string GetNativeWindowPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return string.Empty;
        }

        public static readonly StringBuilder tmpStringBuilder = new StringBuilder(1024 * 8);
    }
}

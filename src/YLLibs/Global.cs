using System;
using System.Diagnostics;

namespace YLLibs
{
    public static class Global
    {
        /// <summary>
        /// The folder of the running program, without a trailing separator.
        /// </summary>
        public static string ModulePath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
        }

        /// <summary>
        /// Opens a web address or file with the program the shell has for it.
        /// </summary>
        public static void ShellOpen(string url)
        {
            Process.Start(url);
        }
    }
}

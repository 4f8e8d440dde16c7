using System.Diagnostics;

namespace belsatra.ViewModels.Common
{
    public static class SysCommandHelper
    {
        /// <summary>
        /// Runs a command line through cmd.exe without a window and does not wait for it.
        /// </summary>
        public static void Exec(string command)
        {
            var info = new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            Process.Start(info);
        }
    }
}

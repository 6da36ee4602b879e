using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace TalveTor
{
    /// <summary>
    /// Keeps one running copy of the program: the name of its mutex and bringing the running copy forward.
    /// </summary>
    public static class LanreLixSingleApplicationInstance
    {
        private const int SW_RESTORE = 9;

        /// <summary>Mutex name: a hash of the program's assembly name.</summary>
        public static readonly string applicationHash = HashOf(Assembly.GetExecutingAssembly().GetName().Name);

        /// <summary>Brings the main window of the copy that is already running to the front.</summary>
        public static void BringToFront()
        {
            Process current = Process.GetCurrentProcess();
            Process running = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id && p.MainWindowHandle != IntPtr.Zero);
            if (running != null)
            {
                ShowWindow(running.MainWindowHandle, SW_RESTORE);
                SetForegroundWindow(running.MainWindowHandle);
            }
        }

        private static string HashOf(string text)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}

/*
 * Keeps one copy of the Windows Forms manager running by holding a mutex named after the executing
 * assembly's simple name. A later launch finds another process with the same name, shows and
 * focuses its main window, then exits. The first instance shows any UI thread exception's message
 * and stack trace in a message box, then runs TMServiceManager.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Pelvotra.M1.Gateway.Manager
{
    using System.Runtime.InteropServices;

    internal static class Program
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced, and owned, for the whole run.
        /// </summary>
        static Mutex mutex;

        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            string assemblyGuid = Assembly.GetExecutingAssembly().GetName().Name;
            // Get the assembly that an entity type is part of, and use that as unique identifier for this application

            bool gotOne;
            // gotOne is true only when this call created the mutex, which also makes this process
            // its owner.
            mutex = new Mutex(true, assemblyGuid, out gotOne);
            if (!gotOne)
            {
                Process other = null;
                // Takes the first same-named process whose Id differs from this one.
                foreach (Process process in processes)
                {
                    if (process.Id != current.Id)
                    {
                        other = process;
                        break;
                    }
                }
                if (other != null)
                {
                    // Command 5 (SW_SHOW) displays the window before it is brought forward.
                    ShowWindow(other.MainWindowHandle, 5);
                    SetForegroundWindow(other.MainWindowHandle);
                }
                return;
            }

            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(h_Application_ThreadException);
            Application.EnableVisualStyles();
            // Must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TMServiceManager());
        }

        private static void h_Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message + "\r\n" + e.Exception.StackTrace);
        }
    }
}

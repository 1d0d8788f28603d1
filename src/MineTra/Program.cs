/*
 * Allows only one launcher instance. The first process runs AppContext.Run on a background thread
 * while the main STA thread shows the splash form. A later process instead broadcasts a message
 * asking the running one to show itself.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using MineTra.General;

namespace MineTra
{
    static class Program
    {
        private const string MUTEX_NAME = "MineTraSingleInstanceMutex";
        public static AppContext appContext { get; private set; }

        private static Mutex m_singleInstanceLock;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The static field keeps the named mutex referenced for the life of the process.
            // WaitOne with a zero timeout tests ownership without blocking.
            m_singleInstanceLock = new Mutex(true, MUTEX_NAME);
            if ( m_singleInstanceLock.WaitOne(TimeSpan.Zero, true) )
            {
                appContext = new AppContext();

                // As a background thread, Run cannot keep the process alive once the splash form's
                // message loop ends.
                var thread = new Thread(appContext.Run) { IsBackground = true };
                thread.Name = "MineTra";
                thread.Start();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Splash());
            }
            else
            {
                // Restore running instance
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}

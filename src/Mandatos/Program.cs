/*
 * Runs the main window in a loop: each pass shows a new splash screen, builds FMain with it and
 * runs the message loop, repeating while the closed window asks for a restart.
 */
using System;
using System.Windows.Forms;

namespace Mandatos
{
    internal static class Program
    {
        /// <summary>
        ///   Startet Mandatos; nach "Konfiguration wechseln" (RestartApplication) mit der gewählten Konfiguration neu.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool restart;
            do
            {
                var main = new FMain(Splasher.Show());
                Application.Run(main);
                // The flag is read before Dispose, because it belongs to the form that is about to
                // be disposed.
                restart = main.RestartApplication;
                main.Dispose();
            } while (restart);
        }
    }
}

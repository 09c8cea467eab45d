/*
 * Starts the program on an STA thread: enables visual styles and default text rendering, then runs
 * MainForm until it closes.
 */
using System;
using System.Windows.Forms;

namespace MideRia
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

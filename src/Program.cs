/*
 * Starts the application, showing the advanced form when any argument is /adv or -adv in any
 * letter case, and the simple form otherwise.
 */
using System;
using System.Windows.Forms;

namespace DbUpdate
{
    static class Program
    {
        /// <summary>
        /// Set by InitializeApp before Main chooses the form, and never cleared, so one matching
        /// argument is enough.
        /// </summary>
        private static bool launchAdvancedUI = false;

        /// <summary>
        /// Anything before legit app start.
        /// </summary>
        /// <param name="args"></param>
        static void InitializeApp(string[] args)
        {
            foreach (string it in args)
            {
                String arg = it.ToLower();

                if (arg == "/adv" || arg == "-adv")
                {
                    launchAdvancedUI = true;
                }
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            InitializeApp(args);

            if (launchAdvancedUI)
            {
                Application.Run(new AdvancedUI());
            }
            else
            {
                Application.Run(new SimpleUI());
            }
        }
    }
}

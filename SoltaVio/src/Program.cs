/*
 * Starts the Windows Forms application and opens FormMain. Admin mode is passed in as true when
 * any command-line argument matches _adminPass, ignoring case.
 */
using System;
using System.Windows.Forms;

namespace SoltaVio
{
    static class Program
    {

        internal static string _adminPass = "smartView";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            bool adminMode = false;
            if (args.Length > 0)
                adminMode = IsInArgs(args, _adminPass);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain(adminMode));
        }

        internal static bool IsInArgs(string[] args, string arg)
        {
            // Both sides are lowercased, so any casing of the password matches. The loop returns
            // on the first match.
            foreach (string s in args)
                if (s.ToLower() == arg.ToLower())
                    return true;

            return false;
        }
    }
}

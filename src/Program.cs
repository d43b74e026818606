/*
 * Starts the application on a single-threaded apartment thread with visual styles, runs the form's
 * message loop, and shows any exception that escapes in a message box.
 */
using System;
using System.Windows.Forms;

namespace RegistryRepairApplication
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Run returns when the form closes, and Main then ends.
                Application.Run(new FormRegistryRepairApp());
            }
            catch (Exception exc) 
            {
                MessageBox.Show("Exception : " + exc.Message);
            }
        }

       
    }
}

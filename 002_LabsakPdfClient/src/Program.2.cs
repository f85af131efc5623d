/*
 * Starts the desktop client. It loads the log4net settings from the application config, then runs
 * the fPdfClient form on the Windows Forms message loop until that form closes.
 */
using System;
using System.Windows.Forms;
using log4net;
using log4net.Config;
namespace LabsakPdfClient
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
                // Runs first so the following debug entry and every logger created later write to
                // the configured appenders.
                XmlConfigurator.Configure();
                log.Debug("starting pdf converter");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new fPdfClient());
           
        }
    }
}

/*
 * Shows the newest log rows in a window that binds to itself. FetchLog reads up to 500 rows from
 * the log table, newest first, through the shared session factory and appends them to LogItems.
 * The copy button joins the loaded rows into text for the clipboard.
 */
namespace DMTransferClient
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Interaction logic for LogViewer.xaml
    /// </summary>
    public partial class LogViewer : Window
    {
        public ObservableCollection<LogItem> LogItems { get; set; }

        public LogViewer()
        {
            InitializeComponent();
            LogItems = new ObservableCollection<LogItem>();
            // The window is its own DataContext, so the XAML binds to LogItems directly.
            this.DataContext = this;
        }

        /// <summary>
        /// Rows are appended without clearing first, so a second call lists them twice.
        /// </summary>
        public void FetchLog()
        {
            // Globals.Sessionfactory must be set before this runs.
            using (NHibernate.ISession sess = Globals.Sessionfactory.OpenSession())
            {
                using (sess.BeginTransaction())
                {
                    foreach (LabSakData.Entities.Log4Net log in sess.Query<LabSakData.Entities.Log4Net>().OrderByDescending(b => b.Date).Take(500))
                    {
                        LogItem item = new LogItem();
                        item.LogDate = log.Date;
                        item.LogLevel = log.Level;
                        // With no exception text, the message ends in a trailing space.
                        item.LogMessage = log.Message + " " + log.Exception;
                        LogItems.Add(item);
                    }
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            string allLogLines = "";
            foreach (LogItem item in LogItems)
            {
                // The level is left out of copied lines; each line is the date, " | " and the
                // message, ended by CRLF.
                string logline = item.LogDate + " | " + item.LogMessage;
                allLogLines += logline + "\r\n";
            }
            // Passing true keeps the text on the clipboard after the application exits.
            Clipboard.SetDataObject(allLogLines, true);
        }

    }
}

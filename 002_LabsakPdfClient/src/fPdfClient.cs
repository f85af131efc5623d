/*
 * Shows the current user's PDF queue and works it. A timer processes the queue and the grouped
 * documents for merging every ten seconds. A watcher on the document folder passes each file whose
 * last-write time changes to the queue. Both paths run the PdfQue work without a synchronization
 * context and then reload the list. The watcher is enabled only when the document folder exists at
 * start.
 */
using log4net;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace LabsakPdfClient
{
    /// <summary>
    /// Main window. Lists the current user's queue, works it on a timer and converts a file in the
    /// document folder as soon as it changes.
    /// </summary>
    public partial class fPdfClient : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));
        private ProgramSettings settings;
        private PdfQue que;

        public fPdfClient()
        {
            InitializeComponent();
            settings = new ProgramSettings();
            que = new PdfQue(settings.LabSakConnectionString, settings.UserId, settings.DocumentPath);
            if (Directory.Exists(settings.DocumentPath))
            {
                // Backslashes in the stored path become the platform separator, so a Windows-style
                // setting still resolves where the separator is '/'.
                fileWatcher.Path = settings.DocumentPath.Replace('\\', Path.DirectorySeparatorChar);
                fileWatcher.EnableRaisingEvents = true;
            }
            else
                log.Error("Dokumentmappe finnes ikke: " + settings.DocumentPath);
            LoadQue();
            timer.Start();
        }

        private void LoadQue()
        {
            try
            {
                lvQue.BeginUpdate();
                lvQue.Items.Clear();
                foreach (QueData data in que.LoadQue())
                    lvQue.Items.Add(new ListViewItem(new string[] { data.Filename, data.DocId.ToString(), data.DateAdded.ToString("dd.MM.yyyy HH:mm") }));
                lvQue.EndUpdate();
            }
            catch (Exception e)
            {
                log.Error("LoadQue: " + e.Message);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopping first means the next ten-second interval starts only after the work and the
            // reload have finished, so ticks cannot pile up behind slow work.
            timer.Stop();
            WithoutSyncContext(() => { que.ProcessQue(); que.ProcessGroupedDocsForMerging(); });
            LoadQue();
            timer.Start();
        }

        private void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Runs on the UI thread, because the designer sets the watcher's SynchronizingObject
            // to this form.
            WithoutSyncContext(() => que.ProcessFile(e.FullPath));
            LoadQue();
        }

        // Mono's HttpWebRequest resumes on the captured SynchronizationContext, which the blocking
        // PDF service calls hold up on this thread; so the queue is worked without one.
        private static void WithoutSyncContext(Action work)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            // The old context is put back in finally, so the form gets it again even when the work
            // throws.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                work();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private void btnClearQue_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Vil du tømme køen?", "Tøm kø", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                que.ClearQue();
                LoadQue();
            }
        }
    }
}

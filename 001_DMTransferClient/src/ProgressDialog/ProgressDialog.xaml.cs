using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace DMTransferClient.ProgressDialog
{
    /// <summary>
    /// What the dialog shows besides its label.
    /// </summary>
    public class ProgressDialogSettings
    {
        /// <summary>A second line under the label, set through ProgressDialog.Current.Report.</summary>
        public static readonly ProgressDialogSettings WithSubLabel = new ProgressDialogSettings { ShowSubLabel = true };

        public bool ShowSubLabel { get; private set; }
    }

    /// <summary>
    /// A modal dialog that stays open, and cannot be closed, while an action runs on a pool thread.
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private bool _done;

        private ProgressDialog(string label, ProgressDialogSettings settings)
        {
            InitializeComponent();
            txtLabel.Text = label;
            txtSubLabel.Visibility = settings.ShowSubLabel ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The dialog of the Execute that is running, for its action to report to; null otherwise.
        /// </summary>
        public static ProgressDialog Current { get; private set; }

        /// <summary>
        /// Runs the action off the UI thread behind the dialog and returns when it has finished: true,
        /// or false after showing the exception that ended the action.
        /// </summary>
        public static bool Execute(Window owner, string label, Action action, ProgressDialogSettings settings)
        {
            ProgressDialog dialog = new ProgressDialog(label, settings) { Owner = owner };
            Exception error = null;
            dialog.Loaded += (s, e) => Task.Run(action).ContinueWith(t =>
            {
                error = t.IsFaulted ? t.Exception.InnerException : null;
                dialog.Dispatcher.Invoke(() =>
                {
                    dialog._done = true;
                    dialog.Close();
                });
            });

            Current = dialog;
            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                Current = null;
            }
            if (error != null)
                MessageBox.Show(owner, error.Message, label, MessageBoxButton.OK, MessageBoxImage.Error);
            return error == null;
        }

        /// <summary>
        /// Sets the sub-label to the formatted text; may be called from any thread.
        /// </summary>
        public void Report(string format, params object[] args)
        {
            string text = string.Format(format, args);
            Dispatcher.BeginInvoke(new Action(() => txtSubLabel.Text = text));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !_done;
            base.OnClosing(e);
        }
    }
}

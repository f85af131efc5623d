/*
 * Lists the queued rows in a window and lets the user delete them one at a time. LoadQue reads
 * every queue row, oldest first, through the shared session factory and turns each into a QueItem
 * that holds its id as a string. Each row's remove button finds its QueItem through the button's
 * DataContext and deletes the matching row in its own transaction. The item leaves the list only
 * when a row was actually deleted.
 */
namespace DMTransferClient
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for QueViewer.xaml
    /// </summary>
    public partial class QueViewer : Window
    {
        public ObservableCollection<DTO.QueItem> QueItems { get; set; }

        public QueViewer()
        {
            InitializeComponent();
            QueItems = new ObservableCollection<DTO.QueItem>();
            this.DataContext = this;
        }

        /// <summary>
        /// Items are appended without clearing, so loading twice repeats them.
        /// </summary>
        public void LoadQue()
        {
            using (var sess = Globals.Sessionfactory.OpenSession())
            using (sess.BeginTransaction())
            {
                foreach (var que in sess.Query<LabSakData.Entities.DocumasterQue>().OrderBy(q => q.QueDate))
                {
                    DTO.QueItem item = new DTO.QueItem();
                    // The id is kept as a string and parsed back into a Guid by RemoveFromQue.
                    item.DocumasterQueId = que.DocumasterQueId.ToString();
                    item.QueDate = que.QueDate;
                    item.CreatedByUserId = que.CreatedByUserId;
                    item.RowInfo = que.RowInfo;
                    QueItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns false when no row has that id, for example if it was already removed. Nothing is
        /// committed then, and disposing the transaction rolls it back.
        /// </summary>
        private bool RemoveFromQue(string queId)
        {
            bool result = false;
            using (var sess = Globals.Sessionfactory.OpenSession())
            using (var tx = sess.BeginTransaction())
            {
                LabSakData.Entities.DocumasterQue q = sess.Get<LabSakData.Entities.DocumasterQue>(new Guid(queId));
                if (q != null)
                {
                    sess.Delete(q);
                    tx.Commit();
                    result = true;
                }
            }
            return result;
        }

        private void btnRemoveFromQue_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a templated row, so its DataContext is that row's QueItem.
            DMTransferClient.DTO.QueItem item = (sender as FrameworkElement).DataContext as DMTransferClient.DTO.QueItem;
            if (RemoveFromQue(item.DocumasterQueId))
                QueItems.Remove(item);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

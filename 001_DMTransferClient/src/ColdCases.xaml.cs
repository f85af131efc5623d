/*
 * Shows archive cases in a sortable list and lets the user tick cases and send them to CaseHelper
 * to be closed, or give a case a new class code that has no sub-codes. AllArchiveCases holds every
 * case, and FilteredArchiveCases is what the list shows; the filter replaces the shown list, and
 * closed cases are removed from both lists. The close button first shows the progress indicator,
 * then runs CloseCases on a BackgroundWorker. The completion handler then trims both lists and
 * hides the indicator. The window is its own DataContext, so bindings read these properties and
 * follow PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using log4net;
using System.Collections.ObjectModel;
using DMTransferClient.DTO;
using System.Data.SqlClient;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace DMTransferClient {
    /// <summary>
    /// Interaction logic for ColdCases.xaml
    /// </summary>
    public partial class ColdCases : Window, INotifyPropertyChanged {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ColdCases));

        private CaseHelper _ch;
        private List<Archive> _archives;
        private Settings _LabsakSettings;
        /// <summary>
        /// Header of the column the list is sorted by and the arrow adorner drawn on it; both stay
        /// null until the first header click.
        /// </summary>
        private GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;
        /// <summary>
        /// The constructor wires this worker so that DoWork runs CloseCases and RunWorkerCompleted
        /// updates the lists.
        /// </summary>
        private BackgroundWorker _transferCasesbackgroundWorker = new BackgroundWorker();

        private ObservableCollection<ArchiveCase> _allArchiveCases;
        private ObservableCollection<ArchiveCase> _filteredArchiveCases;
        private Visibility _progressVisibility = Visibility.Collapsed;

        public ColdCases(CaseHelper ch, List<Archive> archives,Settings setting) {
            _ch = ch;
            _archives = archives;
            // Both collections are created before DataContext is set at the end, so the first
            // binding pass already finds non-null lists.
            AllArchiveCases = new ObservableCollection<ArchiveCase>();
            FilteredArchiveCases = new ObservableCollection<ArchiveCase>();
            this._LabsakSettings = setting;
            InitializeComponent();
            _transferCasesbackgroundWorker.DoWork += new DoWorkEventHandler(_transferCasesbackgroundWorker_DoWork);
            _transferCasesbackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_transferCasesbackgroundWorker_RunWorkerCompleted);
            this.DataContext = this;
        }

        /// <summary>
        /// Runs after DoWork ends. If DoWork threw, reading e.Result throws, and the catch hides
        /// the progress indicator and shows e.Error's message rather than the wrapper's.
        /// </summary>
        private void _transferCasesbackgroundWorker_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e) {
 	        try {
                var closedCases = (List<ArchiveCase>)e.Result;
                // Removing each case from both collections keeps the shown list and the full list
                // in step; a case that is not in the filtered view is simply not found there.
                foreach (ArchiveCase ac in closedCases) {
                    FilteredArchiveCases.Remove(ac);
                    AllArchiveCases.Remove(ac);
                }
                // When no case was closed, no summary box is shown; each failure was already shown
                // on its own by CloseCases.
                if (closedCases.Count > 0) {
                    MessageBox.Show(String.Format("{0} arkivsak(er) ble overført til Documaster arkiv",closedCases.Count),
                        "Overfør arkivsaker", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                ProgressVisibility = Visibility.Collapsed;
            } catch (Exception ex) {
                ProgressVisibility = Visibility.Collapsed;
                MessageBox.Show((e.Error ?? ex).Message);
            }
        }

        private void _transferCasesbackgroundWorker_DoWork(object sender,DoWorkEventArgs e) {
            List<ArchiveCase> closedCases = CloseCases();
            e.Result = closedCases;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property so that bindings read it again; an empty
        /// name tells WPF that every property changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "") {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<ArchiveCase> AllArchiveCases {
            get {
                return _allArchiveCases;
            }
            set {
                _allArchiveCases = value;
                this.NotifyPropertyChanged("AllArchiveCases");
            }
        }

        public ObservableCollection<ArchiveCase> FilteredArchiveCases {
            get {
                return _filteredArchiveCases;
            }
            set {
                _filteredArchiveCases = value;
                this.NotifyPropertyChanged("FilteredArchiveCases");
            }
        }

        /// <summary>
        /// Maps an archive list id to the Id of its linked Documaster series, or to 0 when the
        /// archive is not in _archives or has no series.
        /// </summary>
        private long GetLinkedDocumasterSerieId(int AListeId) {
            long serieId = 0;

            Archive arch = _archives.Find(x => x.ArchiveId == AListeId);
            if (arch != null) {
                if (arch.DocumasterSerie != null) {
                    serieId = arch.DocumasterSerie.Id;
                }
            }

            return serieId;
        }

        /// <summary>
        /// Takes every case ticked for closing in AllArchiveCases, not only the shown ones, and
        /// asks CaseHelper to close each one with its archive's series id. A result code of 0 or
        /// more counts as success; a negative code is logged and shown, and the loop goes on.
        /// Example: three ticked cases with codes 0, -1 and 2 return a list of the first and the
        /// third.
        /// </summary>
        private List<ArchiveCase> CloseCases() {
            List<ArchiveCase> closedCases = new List<ArchiveCase>();
            foreach (ArchiveCase aCase in AllArchiveCases.Where(x => x.DoCloseCase == true)) {
                LabSakResult result = _ch.CloseCase(aCase.AlisteId,aCase.Id,GetLinkedDocumasterSerieId(aCase.AlisteId));
                if (result.ResultCode > -1) {
                    closedCases.Add(aCase);
                } else {
                    _log.Error(result.ResultMessage);
                    MessageBox.Show(result.ResultMessage);
                }
            }
            return closedCases;
        }

        public Visibility ProgressVisibility {
            get {
                return _progressVisibility;
            }
            set {
                _progressVisibility = value;
                this.NotifyPropertyChanged("ProgressVisibility");
            }
        }

        /// <summary>
        /// Lets the dispatcher run queued work of higher priority than Background, such as the
        /// layout and render that show the progress indicator. ExitFrame is queued at Background
        /// priority and ends the pushed frame, so PushFrame returns only after that work is done.
        /// </summary>
        public void DoEvents() {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        public object ExitFrame(object f) {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        private void btnCloseCases_Click(object sender,RoutedEventArgs e) {
            // The indicator is set and flushed with DoEvents before the worker starts, so it is on
            // screen while the cases are closed.
            ProgressVisibility = Visibility.Visible;
            DoEvents();
            _transferCasesbackgroundWorker.RunWorkerAsync();
        }

        private void btnClose_Click(object sender,RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Ticks only those shown cases whose class code is valid; a case with an invalid code
        /// stays unticked, so this box never sends it to CloseCases.
        /// </summary>
        private void chkSelectAll_Checked(object sender,RoutedEventArgs e) {
            foreach (ArchiveCase archiveCase in FilteredArchiveCases) {
                if(archiveCase.ValidClassCode) {
                    archiveCase.DoCloseCase = true;
                }
            }
        }

        /// <summary>
        /// Unticks every shown case, whether its code is valid or not.
        /// </summary>
        private void chkSelectAll_Unchecked(object sender,RoutedEventArgs e) {
            foreach (ArchiveCase archiveCase in FilteredArchiveCases) {
                archiveCase.DoCloseCase = false;
            }
        }

        private void chkOnlyInvalid_Checked(object sender,RoutedEventArgs e) {
            // The new collection is assigned through the setter, whose notification makes the list
            // bind to it; unchecking assigns a copy of all cases again.
            FilteredArchiveCases = new ObservableCollection<ArchiveCase>(AllArchiveCases.Where(x => x.ValidClassCode == false));
        }

        private void chkOnlyInvalid_Unchecked(object sender,RoutedEventArgs e) {
            FilteredArchiveCases = new ObservableCollection<ArchiveCase>(AllArchiveCases);
        }

        /// <summary>
        /// Writes the case's class code to the ArkivNøkkel column of the tbArkivsaker row whose iD
        /// matches the case Id.
        /// </summary>
        private void SaveClassCode(ArchiveCase aCase) {
            DBUtils.Execute(_LabsakSettings.LabSakConnectionString,"UPDATE tbArkivsaker SET ArkivNøkkel = @ClassCode WHERE iD = @Id",false,
                                new SqlParameter("ClassCode",aCase.ClassCode),
                                new SqlParameter("Id",aCase.Id));

        }

        /// <summary>
        /// A code is valid only when no code of the same archive in tbArkivkoder names it as its
        /// parent (Far). Example: if codes 010 and 020 both have 000 as parent, then 000 is invalid
        /// and 010 is valid.
        /// </summary>
        public bool IsArchiveClassValid(string classKey,int AlisteId) {
            bool isValid = true;

            var dataSet = DBUtils.GetDataSetFromSql(_LabsakSettings.LabSakConnectionString ,"SELECT kKode,Navn FROM tbArkivkoder WHERE Far = @ClassKey and AListeId = @ArkivId",false,
                               new SqlParameter("ClassKey",classKey),
                               new SqlParameter("ArkivId",AlisteId));
            if(dataSet.Tables[0].Rows.Count > 0) {
                //har underkoder -> invalid 
                isValid = false;
            } else {
                isValid = true;
            }
            return isValid;
        }

        private void Button_Click(object sender,RoutedEventArgs e) {

        }

        /// <summary>
        /// The clicked button's DataContext is the row's ArchiveCase. The selector gets the codes
        /// of that case's archive and starts at the current code. Only an accepted dialog with a
        /// valid code changes the case, first in memory and then in the database; a cancelled
        /// dialog changes nothing.
        /// </summary>
        private void btnChangeCode_Click(object sender,RoutedEventArgs e) {
            ArchiveCase aCase = (sender as FrameworkElement).DataContext as ArchiveCase;
            ArchiveCodeSelector acs = new ArchiveCodeSelector();
            acs.FetchClassCodes(_LabsakSettings.LabSakConnectionString,aCase.AlisteId);
            acs.CurrentCode = aCase.ClassCode;
            bool? res = acs.ShowDialog();
            if(res.HasValue && res.Value == true) {
                if(IsArchiveClassValid(acs.NewCode,aCase.AlisteId)) {
                    aCase.ClassCode = acs.NewCode;
                    aCase.ValidClassCode = true;
                    SaveClassCode(aCase);
                } else {
                    MessageBox.Show("Ugyldig kode, koden må være på siste nivå");
                }
            }
        }

        /// <summary>
        /// Scrolls the ScrollViewer that this handler is attached to by the raw wheel delta, and
        /// marks the event handled so the default scrolling does not run as well; turning the wheel
        /// up gives a positive delta, so the offset goes down.
        /// </summary>
        private void ListView_PreviewMouseWheel(object sender,MouseWheelEventArgs e) {
            ScrollViewer scv = (ScrollViewer)sender;
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// The column's Tag holds the name of the property to sort by. The old adorner and sort are
        /// removed first, so at most one column is sorted and marked. Clicking the same column
        /// while it is ascending makes it descending; any other click sorts ascending. Example:
        /// clicking Id three times gives ascending, descending, ascending.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender,RoutedEventArgs e) {
            GridViewColumnHeader column = (sender as GridViewColumnHeader);
            string sortBy = column.Tag.ToString();
            if(listViewSortCol != null) {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                lvColdCases.Items.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            if(listViewSortCol == column && listViewSortAdorner.Direction == newDir) {
                newDir = ListSortDirection.Descending;
            }

            listViewSortCol = column;
            listViewSortAdorner = new SortAdorner(listViewSortCol,newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
            lvColdCases.Items.SortDescriptions.Add(new SortDescription(sortBy,newDir));
        }
    }
}

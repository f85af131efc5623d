/*
 * Lists committees (Utvalg) and their past meetings, and lets the user approve a meeting's
 * minutes. Approving sends every document of that meeting through QueHandler; only when the sends
 * succeed is the meeting case file closed and the meeting marked approved in tbMøter. Init must be
 * called after the constructor to load the committees. Choosing a committee reloads Protocols
 * through SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using DMTransferClient.DTO;
using System.Data.SqlClient;
using DMTransferClient.ProgressDialog;
using DocumasterIntegration;

namespace DMTransferClient {
    /// <summary>
    /// Interaction logic for ConfirmProtocolWindow.xaml
    /// </summary>
    public partial class ConfirmProtocolWindow : Window {
        Settings _LabsakSettings = null;
        private QueHandler _queHandler = null;
        private List<Archive> _Archives = null;
        public ConfirmProtocolWindow(Settings setting,QueHandler qh,List<Archive> archives) {
            InitializeComponent();
            _LabsakSettings = setting;
            _queHandler = qh;
            _Archives = archives;
            this.Utvalg = new ObservableCollection<Utvalg>();
            this.Protocols = new ObservableCollection<Protocol>();
            this.DataContext = this;
        }

        public ObservableCollection<Utvalg> Utvalg {
            get; set;
        }
        public ObservableCollection<Protocol> Protocols {
            get; set;
        }

        /// <summary>
        /// The collections are filled in place: they are created before DataContext is set, so
        /// the bindings keep them. Selecting the first committee raises SelectionChanged, which
        /// clears and refills Protocols.
        /// </summary>
        public void Init() {
            GetUtvalg();
        }

        /// <summary>
        /// Loads the committees sorted by name. Setting SelectedIndex to 0 raises SelectionChanged,
        /// which loads that committee's meetings; when there are no committees nothing is selected
        /// and Protocols is not reloaded.
        /// </summary>
        private void GetUtvalg() {
            Utvalg.Clear();
            var reader = DBUtils.GetReaderFromSql(this._LabsakSettings.LabSakConnectionString,
                                        "SELECT Id,Navn FROM tbUtvalg ORDER BY Navn",false,
                                        new List<SqlParameter>().ToArray());
            // Columns are read by position, as in the SELECT: 0 is Id and 1 is Navn.
            while(reader.Read()) {
                Utvalg u = new Utvalg();
                u.Id = (int)reader[0];
                u.Name = (string)reader[1];
                Utvalg.Add(u);
            }
            // Closing the reader also closes its connection, since GetReaderFromSql opens the
            // reader with CloseConnection.
            reader.Close();
            if(Utvalg.Count > 0) {
                cmbUtvalg.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Loads the committee's meetings dated up to now, newest first; Godkjent takes the
        /// Protokoll flag, so meetings that were approved before show as approved.
        /// </summary>
        private void LoadProtocols(int utvalgsId) {
            Protocols.Clear();
            var reader = DBUtils.GetReaderFromSql(this._LabsakSettings.LabSakConnectionString,
                                                            @"SELECT ID,UtvalgsId,Dato, Protokoll FROM tbMøter WHERE Dato <= @Dato AND UtvalgsID = @UtvalgsId ORDER BY Dato DESC", false,
                                                            new SqlParameter("Dato", DateTime.Now),
                                                            new SqlParameter("UtvalgsId", utvalgsId));
            while(reader.Read()) {
                Protocol p = new Protocol() {
                    Id = (int)reader["Id"],
                    Dato = (DateTime)reader["Dato"],
                    Godkjent = (bool)reader["Protokoll"],
                    UtvalgsId = (int)reader["UtvalgsId"],
                };
                Protocols.Add(p);
            }
            reader.Close();
        }

        /// <summary>
        /// Returns the Documaster series id linked to an archive list, or 0 when the archive is not
        /// in _Archives or has no series.
        /// </summary>
        private long GetLinkedDocumasterSerieId(int AListeId) {
            long serieId = 0;

            Archive arch = _Archives.Find(x => x.ArchiveId == AListeId);
            if(arch != null) {
                if(arch.DocumasterSerie != null) {
                    serieId = arch.DocumasterSerie.Id;
                }
            }

            return serieId;
        }

        private void cmbUtvalg_Selected(object sender,RoutedEventArgs e) {
        }

        /// <summary>
        /// Only the first newly selected committee is loaded; a selection that adds no item leaves
        /// Protocols unchanged.
        /// </summary>
        private void cmbUtvalg_SelectionChanged(object sender,SelectionChangedEventArgs e) {
            if(e.AddedItems != null && e.AddedItems.Count > 0) {
                LoadProtocols((e.AddedItems[0] as Utvalg).Id);
            }
        }

        private void CheckBox_Checked(object sender,RoutedEventArgs e) {

        }

        /// <summary>
        /// The row's Protocol comes from the clicked button's DataContext. Nothing happens unless
        /// the user answers Yes; the transfer then runs inside ProgressDialog.Execute, with a
        /// sub-label that counts the documents.
        /// </summary>
        private void btnConfirm_Click(object sender,RoutedEventArgs e) {
            bool transferOk = false;
            Protocol aMeeting = (sender as FrameworkElement).DataContext as Protocol;
            MessageBoxResult mbRes = MessageBox.Show("Vil du godkjenne møtebok? (valget kan ikke angres)","Godkjenne møtebok",MessageBoxButton.YesNo);
            if(mbRes == MessageBoxResult.Yes) {
                ProgressDialog.ProgressDialog.Execute(this,"Overfører innkalling og møtebok",() => {
                    var ds = DBUtils.GetDataSetFromSql(_LabsakSettings.LabSakConnectionString,
                                                            @"SELECT Id,AlisteId FROM tbDokumenter WHERE MøteId=@MøteId",false,
                                                            new SqlParameter("MøteId",aMeeting.Id));
                    // aListeId ends as the AlisteId of the last row read, and that id is used to
                    // close the meeting case file.
                    int aListeId = 0;
                    int docCount = 0;
                    // Each document is queued under a new GUID, with the current user and its
                    // archive's series id. The first failed send ends the loop, so later documents
                    // are not sent. Example: with three documents where the second fails, two
                    // sends are tried and the meeting is not approved. With no documents,
                    // transferOk stays false and nothing is closed or flagged.
                    foreach (System.Data.DataRow rw in ds.Tables[0].Rows) {
                        docCount++;
                        aListeId = (int)rw["AlisteId"];
                        Document doc = new Document() {
                            AlisteId = (int)rw["AlisteId"],
                            CreatedByUserId = _LabsakSettings.LabsakUserId,
                            QueDate = DateTime.Now,
                            DokId = (int)rw["Id"],
                            DocumasterQueId = Guid.NewGuid(),
                            DocumasterSerieId = GetLinkedDocumasterSerieId((int)rw["AlisteId"])
                        };
                        ProgressDialog.ProgressDialog.Current.Report("Overfører dokument {0}",docCount);
                        transferOk = _queHandler.ProcessDocument(doc);
                        if(transferOk == false) {
                            break;
                        }
                    }
                    // The meeting case file is closed, and tbMøter and the in-memory Protocol are
                    // flagged, only when the last document sent succeeded.
                    if(transferOk == true) {
                        _queHandler.CloseMeetingCasefile(aListeId,aMeeting.Id);
                        DBUtils.Execute(_LabsakSettings.LabSakConnectionString,@"UPDATE tbMøter SET Protokoll=@Protokoll WHERE Id = @Id",false,
                                               new SqlParameter("Protokoll",true),
                                                new SqlParameter("Id",aMeeting.Id));
                        aMeeting.Godkjent = true;
                    }
                },ProgressDialogSettings.WithSubLabel);
            }
        }

        private void btnClose_Click(object sender,RoutedEventArgs e) {
            this.Close();
        }
    }
}

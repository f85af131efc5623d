using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DMTransferClient.DTO;
using DocumasterIntegration;
using log4net;
using DocumasterModels = Quanefen.Acta.DocumasterModels;

namespace DMTransferClient
{
    /// <summary>
    /// The settings window: the archive server with its credentials, and the series each archive list
    /// is linked to. Save stores them locally and in the web service and closes with DialogResult
    /// true, upon which DMClient runs Init again; Cancel leaves everything as it was.
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MainWindow));

        private DocumasterWrapper _DocumasterWrapper;
        private Settings _LabSakSettings;
        private CaseHelper _ch;
        private Notifier _Notifier;
        private string _BaseUrl;
        private SettingsWriter _sw;
        private string _IdpServerUrl;
        private string _ExternalSystem;
        private Guid _UserId;
        private bool _activate;
        private string _url;
        private string _username;
        private string _password;
        private Visibility _progressVisibility = Visibility.Collapsed;

        public MainWindow(DocumasterWrapper dmWrapper, Settings labSakSettings, CaseHelper ch, Notifier notifier, string baseUrl, SettingsWriter sw, string idpServerUrl, string externalSystem)
        {
            _DocumasterWrapper = dmWrapper;
            _LabSakSettings = labSakSettings;
            _ch = ch;
            _Notifier = notifier;
            _BaseUrl = baseUrl;
            _sw = sw;
            _IdpServerUrl = idpServerUrl;
            _ExternalSystem = externalSystem;
            Archives = new ObservableCollection<Archive>();
            Series = new ObservableCollection<DTO.DocumasterSerie>();
            InitializeComponent();
            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool ActivateDM { get { return _activate; } set { _activate = value; NotifyPropertyChanged("ActivateDM"); } }
        public string Url { get { return _url; } set { _url = value; NotifyPropertyChanged("Url"); } }
        public string Username { get { return _username; } set { _username = value; NotifyPropertyChanged("Username"); } }
        public string Password { get { return _password; } set { _password = value; NotifyPropertyChanged("Password"); } }
        public Visibility ProgressVisibility { get { return _progressVisibility; } set { _progressVisibility = value; NotifyPropertyChanged("ProgressVisibility"); } }

        /// <summary>
        /// Copies of the archives, so that links changed here reach DMClient only through Save and Init.
        /// </summary>
        public ObservableCollection<Archive> Archives { get; private set; }

        /// <summary>
        /// The series to choose from. Series are only ever added, so that no archive's selected series
        /// drops out of its list.
        /// </summary>
        public ObservableCollection<DTO.DocumasterSerie> Series { get; private set; }

        public void SetSettingsValues(DTO.DocumasterSettings settings, List<Archive> archives)
        {
            ActivateDM = settings.Activate;
            Url = settings.Url;
            Username = settings.Username;
            Password = settings.Password;
            _UserId = settings.UserId;
            foreach (Archive archive in archives)
            {
                Archives.Add(new Archive() { ArchiveId = archive.ArchiveId, ArchiveName = archive.ArchiveName, DocumasterSerie = archive.DocumasterSerie });
                AddSerie(archive.DocumasterSerie);
            }
        }

        private DTO.DocumasterSerie AddSerie(DTO.DocumasterSerie serie)
        {
            if (serie != null && !Series.Contains(serie))
                Series.Add(serie);
            return serie;
        }

        /// <summary>
        /// Shows the progress ring while the UI thread waits for the call; null, after telling the
        /// user, when the call fails.
        /// </summary>
        private T WaitFor<T>(Func<Task<T>> call, string failureText) where T : class
        {
            ProgressVisibility = Visibility.Visible;
            // Lets the ring render before the wait blocks this thread.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            try
            {
                return AsyncHelper.RunSync(call);
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("{0}: {1}", failureText, ex.Message));
                MessageBox.Show(failureText + ": " + ex.Message);
                return null;
            }
            finally
            {
                ProgressVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fetches the series with the values entered; the wrapper made for that also creates series.
        /// </summary>
        private void btnFetchSeries_Click(object sender, RoutedEventArgs e)
        {
            _DocumasterWrapper = new DocumasterWrapper(_LabSakSettings.LabSakConnectionString, Username, Password, Url, _LabSakSettings.DocumentPath, _Notifier, _LabSakSettings.CustomerId, _BaseUrl);
            IEnumerable<DocumasterIntegration.DocumasterSerie> result = WaitFor(() => _DocumasterWrapper.GetSeries(), "Kunne ikke hente arkivdeler");
            if (result == null)
                return;
            foreach (DocumasterIntegration.DocumasterSerie serie in result)
            {
                AddSerie(new DTO.DocumasterSerie() { Id = serie.Id, Title = serie.Title });
            }
        }

        /// <summary>
        /// Creates a series named after an unlinked archive and links the archive to it.
        /// </summary>
        private void btnCreateSerie_Click(object sender, RoutedEventArgs e)
        {
            Archive archive = (sender as FrameworkElement).DataContext as Archive;
            DocumasterIntegration.DocumasterSerie serie = WaitFor(() => _DocumasterWrapper.CreateSerie(archive.ArchiveName), "Kunne ikke opprette arkivdel");
            if (serie != null)
            {
                archive.DocumasterSerie = AddSerie(new DTO.DocumasterSerie() { Id = serie.Id, Title = serie.Title });
            }
        }

        /// <summary>
        /// Lists the cases of a linked archive that are not yet in the archive, for transfer.
        /// </summary>
        private void btnColdCases_Click(object sender, RoutedEventArgs e)
        {
            Archive archive = (sender as FrameworkElement).DataContext as Archive;
            List<ArchiveCase> cases = _ch.FetchCases(archive.ArchiveId);
            if (cases.Count == 0)
            {
                MessageBox.Show("Fant ingen arkivsaker");
                return;
            }
            ColdCases cc = new ColdCases(_ch, Archives.ToList(), _LabSakSettings) { Owner = this };
            foreach (ArchiveCase ac in cases)
            {
                cc.AllArchiveCases.Add(ac);
                cc.FilteredArchiveCases.Add(ac);
            }
            cc.ShowDialog();
        }

        private void btnQue_Click(object sender, RoutedEventArgs e)
        {
            QueViewer qv = new QueViewer() { Owner = this };
            qv.LoadQue();
            qv.ShowDialog();
        }

        private void btnLog_Click(object sender, RoutedEventArgs e)
        {
            LogViewer lv = new LogViewer() { Owner = this };
            lv.FetchLog();
            lv.ShowDialog();
        }

        /// <summary>
        /// Stores the settings in the local table and each link in tbArkivListe, then pushes the
        /// settings to the web service, which Init reads first. If the push fails the window stays
        /// open, so that Init does not start from the service's old settings.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            _sw.SaveSettings(_LabSakSettings.CustomerId, Url, Username, Password, ActivateDM);
            foreach (Archive archive in Archives.Where(a => a.DocumasterSerie != null))
            {
                DBUtils.Execute(_LabSakSettings.LabSakConnectionString, "UPDATE tbArkivListe SET DocumasterSerieId = @SerieId WHERE Id = @Id", false,
                    new SqlParameter("SerieId", archive.DocumasterSerie.Id),
                    new SqlParameter("Id", archive.ArchiveId));
            }

            // As when Init saves the local settings, a user id is made once.
            if (_UserId == Guid.Empty)
                _UserId = Guid.NewGuid();
            var settings = new DocumasterModels.DMCustomerSettings
            {
                DocumasterUrl = Url,
                IsActive = ActivateDM,
                Password = Password,
                SsoId = _LabSakSettings.CustomerId,
                UserId = _UserId,
                UserName = Username,
                ExternalSystem = _ExternalSystem,
                IdpServerUrl = _IdpServerUrl
            };
            if (WaitFor(() => PushSettings(settings), "Kunne ikke lagre innstillingene i tjenesten") != null)
            {
                this.DialogResult = true;
            }
        }

        private async Task<HttpResponseMessage> PushSettings(DocumasterModels.DMCustomerSettings settings)
        {
            var response = await DMClient.PostSettings(_BaseUrl, _LabSakSettings.CustomerId, settings);
            return response.EnsureSuccessStatusCode();
        }
    }
}

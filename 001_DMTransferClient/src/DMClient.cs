/*
 * Serves as a COM-visible bridge between a host case-archive database and a remote document
 * archive service. Init must run first: it resolves the proxy base URL, configures logging, builds
 * the NHibernate session factory and the shared SQL connection, then loads settings, series and
 * archives into fields that every later call reads. Archives linked to a remote series are the
 * gate for all transfer work, because a series id of 0 makes queueing, uploading and case writing
 * return early. The queue handler is created only when settings are active and at least one series
 * was fetched, so queue-related methods do nothing otherwise. The "Common" region numbers and
 * copies cases and documents when a case is reopened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using DocumasterIntegration;
using log4net;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using FluentNHibernate.Conventions.Helpers;
using System.Data.SqlClient;
using System.Data;
using NHibernate;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using DMTransferClient.DTO;
using DMTransferClient.DnsService;
using LabSakData.Entities;
using DMTransferClient.Helpers;
using DocumasterModels = Quanefen.Acta.DocumasterModels;
using System.Net.Http.Formatting;
using ProgressViewer;
using CommonUtils;

namespace DMTransferClient
{
    /// <summary>
    /// AutoDual exposes the public members as a dual COM interface under the fixed Guid below, so
    /// COM clients registered against this Guid stop binding if it changes.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0ECB97D2-5FF5-4062-B5DE-1457E2FD0D43")]
    public class DMClient : IDMClient
    {
        /// <summary>
        /// Stays null unless Init finds active settings and at least one series; queue methods
        /// check for null and return without doing anything.
        /// </summary>
        private QueHandler _qh;
        /// <summary>
        /// Filled by TryFetchSeries and searched by id when archives are linked; Init replaces it
        /// so a repeated Init does not add the series a second time.
        /// </summary>
        private List<DTO.DocumasterSerie> DMSeries = new List<DTO.DocumasterSerie>();
        /// <summary>
        /// Shared by queue and case operations; it is created in Init and opened lazily by
        /// GetConnection.
        /// </summary>
        private SqlConnection _connection;
        private ISessionFactory _sf;
        /// <summary>
        /// One entry per local archive row, each with its linked series or null; the lookups that
        /// return a series id search this list by ArchiveId.
        /// </summary>
        private List<Archive> _Archives;
        private DTO.DocumasterSettings _Settings;
        private SettingsWriter _sw;
        private DocumasterWrapper _DocumasterWrapper;
        private Notifier _Notifier;
        private ILog _log;
        private Settings _LabSakSettings;
        /// <summary>
        /// Default base address, replaced in Init when the lookup service returns a non-empty
        /// address.
        /// </summary>
        private string _BaseUrl = "https://archiveapi.example/documasterapi/";

        public DMClient()
        {
            // Registered before anything else so that a later request for Newtonsoft.Json can be
            // answered by EmbeddedAssemblyResolver.
            AppDomain.CurrentDomain.AssemblyResolve += EmbeddedAssemblyResolver;
            try
            {
                _Notifier = new Notifier();
            }
            catch (Exception ex)
            {
                // A failing Notifier is reported in a message box and the constructor still
                // completes, leaving _Notifier null for the wrappers created in Init.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks a SOAP lookup service for the proxy address under the key "DMProxyAPI" and stores
        /// it in _BaseUrl; any failure is swallowed, which keeps the default base URL.
        /// </summary>
        private void LookupDMProxyUrl()
        {
            try
            {
                System.ServiceModel.BasicHttpBinding binding1 = new System.ServiceModel.BasicHttpBinding();
                binding1.Name = "MyServicesSoap";
                binding1.CloseTimeout = System.TimeSpan.FromMinutes(1);
                binding1.OpenTimeout = System.TimeSpan.FromMinutes(1);
                binding1.ReceiveTimeout = System.TimeSpan.FromMinutes(1);
                binding1.SendTimeout = System.TimeSpan.FromMinutes(1);
                binding1.AllowCookies = false;
                binding1.BypassProxyOnLocal = false;
                binding1.HostNameComparisonMode = System.ServiceModel.HostNameComparisonMode.StrongWildcard;
                binding1.MaxBufferSize = 65536;
                binding1.MaxBufferPoolSize = 524288;
                binding1.MessageEncoding = System.ServiceModel.WSMessageEncoding.Text;
                binding1.TextEncoding = System.Text.Encoding.UTF8;
                binding1.TransferMode = System.ServiceModel.TransferMode.Buffered;
                binding1.UseDefaultWebProxy = true;
                binding1.ReaderQuotas.MaxDepth = 32;
                binding1.ReaderQuotas.MaxStringContentLength = 8192;
                binding1.ReaderQuotas.MaxArrayLength = 16384;
                binding1.ReaderQuotas.MaxBytesPerRead = 4096;
                binding1.ReaderQuotas.MaxNameTableCharCount = 16384;
                // Transport security means the call runs over HTTPS with no client credentials at
                // transport level.
                binding1.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                binding1.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.None;
                binding1.Security.Transport.ProxyCredentialType = System.ServiceModel.HttpProxyCredentialType.None;
                binding1.Security.Transport.Realm = "";
                binding1.Security.Message.ClientCredentialType = System.ServiceModel.BasicHttpMessageCredentialType.UserName;
                binding1.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;
                System.ServiceModel.EndpointAddress address1 = new System.ServiceModel.EndpointAddress("https://dnslookup.example/DnsLookup/service.asmx");
                var oerror = ""; // Won't be used...

                ServiceSoapClient db = new ServiceSoapClient(binding1, address1);

                // The out error text is ignored; only a non-empty address replaces the default.
                var url = db.GetServerAddress("DMProxyAPI", out oerror);

                if (!string.IsNullOrEmpty(url))
                {
                    _BaseUrl = url;
                }
                db.Close();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Loads Newtonsoft.Json from a subfolder of the application base directory whenever the
        /// runtime cannot resolve it; any other assembly name returns null, leaving that load to
        /// fail as it normally would.
        /// </summary>
        private static Assembly EmbeddedAssemblyResolver(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("Newtonsoft.Json"))
                return Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Documaster", "Newtonsoft.Json.dll"));

            return null;
        }

        /// <summary>
        /// Returns Guid.Empty when the table is empty, which Init treats as "no customer registered
        /// yet"; a failed query is thrown on, so that Init does not make a new id in its place.
        /// </summary>
        private Guid GetCustomerId(string connectionstring)
        {
            Guid result = Guid.Empty;
            try
            {
                // The query has no ORDER BY, so when the table has several rows any one of them
                // may be returned.
                result = DBUtils.GetScalarFromSql<Guid>(connectionstring, "SELECT TOP(1) Id FROM DocumasterSettings", false, new List<SqlParameter>().ToArray());
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns true on success; any failure is rethrown as a plain Exception whose message
        /// joins the outer and inner messages, so the original exception type is not passed to the
        /// caller.
        /// </summary>
        public bool Init(string LabSakConnectionString, string DocumentPath, int UserId, string Username)
        {
            try
            {
                // Runs first because _BaseUrl is read by ReadSettings and by both wrappers built
                // below.
                LookupDMProxyUrl();
                // Reset so that a repeated Init does not keep the archives, series and queue handler
                // of the previous run.
                _Archives = new List<Archive>();
                DMSeries = new List<DTO.DocumasterSerie>();
                _qh = null;
                // Logging is configured from the same connection string before _log is first used.
                LogFactory.Configure(LabSakConnectionString);
                _log = LogManager.GetLogger(typeof(DMClient));
                _log.Info(String.Format("Startup - DocPath: {0}", DocumentPath));

                var customerId = GetCustomerId(LabSakConnectionString);
                _Settings = new DTO.DocumasterSettings();
                _LabSakSettings = new Settings(LabSakConnectionString, DocumentPath, UserId, Username, customerId);

                // The session factory must exist before ReadSettings, which opens its sessions
                // from _sf.
                _sf = Fluently.Configure().Database(MsSqlConfiguration.MsSql2005.ConnectionString(LabSakConnectionString)).Mappings(m => m.FluentMappings.AddFromAssemblyOf<Dokument>()).BuildSessionFactory();

                Globals.Sessionfactory = _sf;
                // Disposes the connection from a previous Init so that re-initialising does not
                // leave it open.
                _connection?.Dispose();
                _connection = new SqlConnection(LabSakConnectionString);

                _sw = new SettingsWriter(_sf);

                // With an empty id no settings are read at all, and a new id is made instead.
                if (_LabSakSettings.CustomerId != Guid.Empty)
                {
                    try
                    {


                        // ReadSettings is async, so it is run on the thread pool and waited on
                        // synchronously; its exceptions propagate out to the outer catch.
                        Task.Run(async () =>
                        {
                            await ReadSettings(_LabSakSettings.CustomerId);
                        }).GetAwaiter().GetResult();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                else
                {
                    _LabSakSettings.CustomerId = Guid.NewGuid();
                }
                // Built after ReadSettings because it takes the username, password and URL that
                // ReadSettings loaded.
                _DocumasterWrapper = new DocumasterWrapper(LabSakConnectionString, _Settings.Username, _Settings.Password, _Settings.Url, DocumentPath, _Notifier, _LabSakSettings.CustomerId, _BaseUrl);

                // Same test as DMIsSetup: the queue handler exists only for active settings with
                // at least one fetched series.
                if (_Settings.Activate && DMSeries.Count > 0)
                {
                    _qh = new QueHandler(LabSakConnectionString, _sf, _Settings.Username, _Settings.Password, _Settings.Url, DocumentPath, _Notifier, _LabSakSettings.CustomerId, _BaseUrl);
                }
                return true;
            }
            catch (Exception ex)
            {
                string errorMessage = ex.Message;
                if (ex.InnerException != null)
                    errorMessage += " - " + ex.InnerException.Message;
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Returns false when tbArkivkoder has any row whose Far column equals classKey in the
        /// given archive, and true when there are none.
        /// </summary>
        public bool IsArchiveClassValid(string classKey, int AlisteId)
        {
            bool result = true;

            if (DBUtils.GetDataSetFromSql(_LabSakSettings.LabSakConnectionString, "SELECT kKode,Navn FROM tbArkivkoder WHERE Far = @ClassKey and AListeId = @ArkivId", false, new SqlParameter("ClassKey", classKey), new SqlParameter("ArkivId", AlisteId)).Tables[0].Rows.Count > 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        private Dictionary<int, ArchiveCase> FetchCasesInvalidClassId()
        {
            Dictionary<int, ArchiveCase> cases = new Dictionary<int, ArchiveCase>();
            // Selects cases whose ArkivNøkkel appears in the Far column of tbArkivkoder, ordered
            // by archive and case date.
            IDataReader r = DBUtils.GetReaderFromSql(_LabSakSettings.LabSakConnectionString, "select Id,AListeId,ArkivNøkkel from tbArkivSaker where ArkivNøkkel in (select far from tbArkivkoder) order by alisteId,SaksDato", false);
            while (r.Read())
            {
                ArchiveCase arcase = new ArchiveCase();
                arcase.Id = (int)r[0];
                arcase.AlisteId = (int)r[1];
                arcase.ClassCode = (String)r[2];

                // Dictionary.Add throws on a repeated Id, so the result holds one entry per case
                // Id.
                cases.Add(arcase.Id, arcase);
            }
            r.Close();
            return cases;
        }

        /// <summary>
        /// Appends the remote series to the DMSeries field and returns that same list; without URL,
        /// username and password it returns the list unchanged.
        /// </summary>
        private async Task<List<DTO.DocumasterSerie>> TryFetchSeries()
        {
            try
            {
                if (!string.IsNullOrEmpty(_Settings.Url) && !string.IsNullOrEmpty(_Settings.Username) && !string.IsNullOrEmpty(_Settings.Password))
                {
                    // A separate wrapper with an empty document path is enough here because only
                    // GetSeries is called on it.
                    var dmWrapper = new DocumasterWrapper(_LabSakSettings.LabSakConnectionString, _Settings.Username, _Settings.Password, _Settings.Url, "", _Notifier, _LabSakSettings.CustomerId, _BaseUrl);

                    IEnumerable<DocumasterIntegration.DocumasterSerie> result = await dmWrapper.GetSeries();

                    foreach (DocumasterIntegration.DocumasterSerie serie in result)
                    {
                        DTO.DocumasterSerie item = new DTO.DocumasterSerie() { Id = serie.Id, Title = serie.Title };
                        DMSeries.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so the caller gets whatever series were
                // added before it.
                _log.Error(String.Format("{0}: {1}", nameof(TryFetchSeries), ex.Message));
            }
            return DMSeries;

        }

        /// <summary>
        /// Maps the given values and the stored customer id into the remote settings model and
        /// posts them through PostSettings.
        /// </summary>
        private async Task SaveSettings(bool activateDM, string dmUrl, string dmUsername, string dmPwd,
                                  Guid dmUserId,
                                  string idpUrl)
        {
            var settings = new DocumasterModels.DMCustomerSettings
            {
                DocumasterUrl = dmUrl,
                IsActive = activateDM,
                Password = dmPwd,
                SsoId = _LabSakSettings.CustomerId,
                UserId = dmUserId,
                UserName = dmUsername,
                ExternalSystem = "Labsak",
                IdpServerUrl = idpUrl
            };
            await PostSettings(_BaseUrl, _LabSakSettings.CustomerId, settings);
        }

        /// <summary>
        /// Posts the settings to the web service; SaveSettings and the settings window both save
        /// through here.
        /// </summary>
        internal static async Task<HttpResponseMessage> PostSettings(string baseUrl, Guid customerId, DocumasterModels.DMCustomerSettings settings)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                var serverToken = TokenHelper.GetServerAuthHeader("acta.api");
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", serverToken);
                // The customer id is part of the route; the response is returned unchecked, so
                // callers must inspect its status themselves.
                return await httpClient.PostAsJsonAsync<DocumasterModels.DMCustomerSettings>("api/" + customerId.ToString() + "/Customer/SaveDocumasterSettings", settings);
            }
        }

        /// <summary>
        /// True only when settings are active and at least one series was fetched; this is the same
        /// condition that makes Init create the queue handler.
        /// </summary>
        public bool DMIsSetup()
        {
            return (_Settings.Activate == true) && (DMSeries.Count > 0);
        }

        /// <summary>
        /// Returns null on a non-success status, on an exception, and when the service reports an
        /// error, because the throw on HasError is caught by the catch below; ReadSettings treats
        /// null as "no remote settings".
        /// </summary>
        private async Task<DocumasterModels.DMCustomerSettings> ReadDocumasterSettings(Guid customerId)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(_BaseUrl);
                    var serverToken = TokenHelper.GetServerAuthHeader("acta.api");
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", serverToken);
                    // The settings are requested with a POST whose body is an empty string, with
                    // the customer id in the route.
                    var response = await httpClient.PostAsJsonAsync<string>("api/" + customerId.ToString() + "/Customer/GetDocumasterSettings", "");
                    if (response.IsSuccessStatusCode)
                    {
                        var serviceResponse = await response.Content.ReadAsAsync<DocumasterModels.DMServiceResponse<DocumasterModels.DMCustomerSettings>>();
                        if (!serviceResponse.HasError)
                            return serviceResponse.ResponseValue;

                        throw new Exception("Error reading Documaster settings: " + serviceResponse.ErrorMessage);
                    }
                    _log.Error("Error in reading Documaster settings, response not success");
                    return null;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error in read documaster settings: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Loads settings (remote first, else the local table), fetches the series, then rebuilds
        /// _Archives with each archive linked to its series. Errors are logged and rethrown to
        /// Init.
        /// </summary>
        private async Task ReadSettings(Guid customerId)
        {
            try
            {
                using (ISession session = _sf.OpenSession())
                {
                    using (var transaction = session.BeginTransaction())
                    {

                        var settings = await ReadDocumasterSettings(customerId);
                        if (settings != null)
                        {
                            _Settings.Activate = settings.IsActive;
                            _Settings.Password = settings.Password;
                            _Settings.Url = settings.DocumasterUrl;
                            _Settings.Username = settings.UserName;
                            _Settings.UserId = settings.UserId;
                            _Settings.ExternalSystem = settings.ExternalSystem;
                            _Settings.IdpServerUrl = settings.IdpServerUrl;

                        }
                        else
                        {
                            // Fallback when the remote service has nothing: only the first local
                            // settings row is used, and if none exists _Settings keeps its current
                            // values.
                            var docSettings = session.Query<LabSakData.Entities.DocumasterSettings>().Select(s => s).FirstOrDefault();
                            if (docSettings != null)
                            {
                                _Settings.Activate = docSettings.Activate;
                                // The port suffix is appended to the local URL, while the IdP URL
                                // below is derived from the URL without it.
                                _Settings.Url = docSettings.Url + ":8083";
                                _Settings.Username = docSettings.Username;
                                // A new user id is generated on every fallback read; it is saved
                                // remotely together with the other values below.
                                _Settings.UserId = Guid.NewGuid();
                                _Settings.Password = docSettings.Password;
                                _Settings.ExternalSystem = "LabSak";
                                _Settings.IdpServerUrl = UrlToIdpUrl(docSettings.Url);

                                // Writes the migrated local settings to the remote service so that
                                // a later ReadSettings finds them there; the response is not
                                // checked.
                                await SaveSettings(_Settings.Activate, _Settings.Url, _Settings.Username, _Settings.Password,
                                    _Settings.UserId,
                                    _Settings.IdpServerUrl);
                            }
                        }
                        // Must follow the settings load, since TryFetchSeries needs the URL and
                        // credentials just set.
                        DMSeries = await TryFetchSeries();
                        _log.Info($"Hentet {this.DMSeries.Count} arkivdel fra Documaster");
                        foreach (var item in session.Query<Arkiv>().OrderBy(x => x.ArkivNavn).Select(a => a))
                        {
                            DTO.DocumasterSerie linkedSerie = null;
                            // A series id of 0 or less means the archive is not linked; an id
                            // missing from DMSeries also leaves the link null.
                            if (item.DocumasterSerieId > 0)
                            {
                                linkedSerie = DMSeries.Find(x => x.Id == item.DocumasterSerieId);
                            }

                            Archive arkiv = new Archive() { ArchiveId = item.Id, ArchiveName = item.ArkivNavn, DocumasterSerie = linkedSerie };
                            _Archives.Add(arkiv);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Readsettings: {ex.Message}");

                throw;
            }
        }

        /// <summary>
        /// Keeps the URL up to and including the first ".no", or failing that the first ".tech",
        /// and appends "/idp/oauth2"; a URL with neither, or an empty one, gives an empty string.
        /// </summary>
        private string UrlToIdpUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";

            int i = url.IndexOf(".no");
            if (i > -1)
                return url.Substring(0, i + 3) + "/idp/oauth2";

            i = url.IndexOf(".tech");
            if (i > -1)
                return url.Substring(0, i + 5) + "/idp/oauth2";

            return "";
        }

        /// <summary>
        /// Opens the shared connection only when it is Closed and returns the same instance each
        /// time; it needs Init to have created _connection.
        /// </summary>
        private SqlConnection GetConnection()
        {
            if (_connection.State == System.Data.ConnectionState.Closed)
            {
                _connection.Open();
            }
            return _connection;
        }

        public void TryPeekQue()
        {
            if (_qh == null)
                return;

            // The queue is processed only when TryPeek returns a positive count.
            if (_qh.TryPeek(GetConnection(), 30) > 0)
            {
                ReadAndProcessQue();
            }
        }

        /// <summary>
        /// Returns 0 when the archive is not in _Archives or has no linked series; callers treat 0
        /// as "not linked" and skip the work.
        /// </summary>
        long GetLinkedDocumasterSerieIdInternal(int AListeId)
        {
            long SerieId = 0;
            Archive a = _Archives.Find(x => x.ArchiveId == AListeId);

            if ((a != null) && (a.DocumasterSerie != null))
            {
                SerieId = a.DocumasterSerie.Id;
            }
            return SerieId;
        }

        /// <summary>
        /// String form of the lookup above, returning an empty string instead of 0 when nothing is
        /// linked.
        /// </summary>
        public string GetLinkedDocumasterSerieId(int AListeId)
        {
            string result = "";
            Archive a = _Archives.Find(x => x.ArchiveId == AListeId);

            if ((a != null) && (a.DocumasterSerie != null))
            {
                result = a.DocumasterSerie.Id.ToString();
            }
            return result;
        }

        /// <summary>
        /// Silently skips the item when there is no queue handler, when its archive has no linked
        /// series, or when the document already has a queue row; other errors are logged and
        /// rethrown.
        /// </summary>
        public void WriteToQue(QueItem queItem)
        {
            if (_qh == null)
                return;

            try
            {
                long serieId = GetLinkedDocumasterSerieIdInternal(queItem.AlisteId);
                if (serieId == 0) return;

                // Checks the table for the document id, so a document is queued once no matter how
                // often it is written.
                if (QueItemExists(queItem.DokId))
                    return;

                DocumentRow qItem = new DocumentRow()
                {
                    AlisteId = queItem.AlisteId,
                    CreatedByUserId = queItem.CreatedByUserId,
                    DocumasterQueId = Guid.NewGuid(),
                    DokId = queItem.DokId,
                    QueDate = DateTime.Now,
                    DocumasterSerieId = serieId,
                    RowInfo = queItem.RowInfo
                };
                _qh.WriteToQue(GetConnection(), qItem);
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("{0}: {1}", nameof(WriteToQue), ex.Message));
                throw;
            }
        }

        public bool QueItemExists(int DokId)
        {
            // Counts queue rows for the document id; any count above zero means the document is
            // already queued.
            return DBUtils.GetScalarFromSql<int>(_LabSakSettings.LabSakConnectionString, "SELECT COUNT(*) from DocumasterQue WHERE DokId =@DocId", false, new SqlParameter("DocId", DokId)) > 0;
        }

        #region Common

        /// <summary>
        /// Case numbers take the form "YY/NNNNN" and are numbered per archive per calendar year;
        /// the substring reads the five digits after the "YY/" of the current maximum.
        /// </summary>
        string GetNextNumber(int ArkivId)
        {
            // Example: in a year ending in 24, a stored maximum of "24/00017" gives lopeNr 17,
            // then 18, and the result "24/00018"; with no case this year the result is "24/00001".
            var thisYear = DateTime.Now.ToString("yy");
            string nextNr = thisYear + "/00001";

            // The year window runs from 1 January up to, but not including, 1 January of the next
            // year, matched on Saksdato.
            DateTime firstDate = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime lastDate = new DateTime(DateTime.Now.Year + 1, 1, 1);

            // MAX over strings works here because the counter is zero-padded to a fixed width, so
            // text order matches number order.
            var omax = DBUtils.GetScalarFromSql<string>(_LabSakSettings.LabSakConnectionString, "SELECT Max(Saksnummer) FROM tbArkivsaker WHERE Saksdato >= @StartDate AND Saksdato < @EndDate AND AListeId = @ArkivId", false,
                new SqlParameter("StartDate", firstDate),
                new SqlParameter("EndDate", lastDate),
                new SqlParameter("ArkivId", ArkivId));

            if (!string.IsNullOrEmpty(omax))
            {
                //Find lopenr
                int lopeNr = int.Parse(omax.Substring(3, 5));
                lopeNr++;

                nextNr = string.Format("{0}/{1}", thisYear, lopeNr.ToString().PadLeft(5, '0'));
            }
            return nextNr;
        }

        /// <summary>
        /// Document serial numbers take the form "NNNNNN/YY", counted per archive and LøpeÅr;
        /// example: a maximum of "000041/24" gives 42 and "000042/24", and with no rows the result
        /// is "000001/24".
        /// </summary>
        string GenerateLopenr(ISession session, int ArkivId)
        {
            var thisYear = DateTime.Now.ToString("yy");
            string nextLope = string.Format("{0}/{1}", "000001", thisYear);

            // This query runs through the given session, unlike GetNextNumber, which opens its own
            // connection from the connection string.
            var omax = DBUtils.GetScalarFromSql<string>(session, "SELECT Max(DokLøpeNr) FROM tbDokumenter WHERE LøpeÅr = @LopeAar AND AListeId = @ArkivId",
                new SqlParameter("LopeAar", thisYear),
                new SqlParameter("ArkivId", ArkivId));

            if (!string.IsNullOrEmpty(omax))
            {
                //Find lopenr
                int lopeNr = int.Parse(omax.Substring(0, 6));
                lopeNr++;

                nextLope = string.Format("{0}/{1}", lopeNr.ToString().PadLeft(6, '0'), thisYear);
            }
            return nextLope;
        }

        /// <summary>
        /// The document number is the case number followed by "-NNN"; the counter is read at
        /// positions 9 to 11, which matches case numbers eight characters long ("YY/NNNNN").
        /// </summary>
        string GenerateDocNr(ISession session, int ArkivId, string SakNr)
        {
            // With no documents under the case yet, numbering starts at "-001"; example: SakNr
            // "24/00018" with a maximum of "24/00018-004" gives 5 and "24/00018-005".
            string nextDocNr = string.Format("{0}-{1}", SakNr, "001");

            var omax = DBUtils.GetScalarFromSql<string>(session, "SELECT Max(DokumentNr) FROM tbDokumenter WHERE SakNr=@SakNr AND AListeId = @ArkivId",
                new SqlParameter("SakNr", SakNr),
                new SqlParameter("ArkivId", ArkivId));

            if (!string.IsNullOrEmpty(omax))
            {
                int docNr = int.Parse(omax.Substring(9, 3)) + 1;
                nextDocNr = string.Format("{0}-{1}", SakNr, docNr.ToString().PadLeft(3, '0'));
            }

            return nextDocNr;
        }

        /// <summary>
        /// Example: newDocId 42 and "report.pdf" give "0000042.pdf"; a name without an extension
        /// gives just the seven padded digits.
        /// </summary>
        string GenerateFileName(string oldDocName, int newDocId)
        {
            return string.Format("{0}{1}", newDocId.ToString().PadLeft(7, '0'), Path.GetExtension(oldDocName));
        }

        /// <summary>
        /// Both names are relative to the document folder; File.Copy does not overwrite, so an
        /// existing destination throws, and ReopenCase turns that into result code -1 with a
        /// rollback.
        /// </summary>
        void MakeFileCopy(string sourceFile, string destinationFile)
        {
            File.Copy(Path.Combine(_LabSakSettings.DocumentPath, sourceFile), Path.Combine(_LabSakSettings.DocumentPath, destinationFile));
        }

        /// <summary>
        /// "Reopening" creates a new case with a new number and status "B" that copies the old
        /// case's fields and its documents, files included; the old case itself is left unchanged.
        /// An unknown id commits nothing and still reports the default result.
        /// </summary>
        public LabSakResult ReopenCase(int AlistId, int ACaseId)
        {
            LabSakResult result = new LabSakResult();
            var conn = GetConnection();

            // Computed before the session opens, through its own connection, so it does not see
            // rows of the transaction below.
            string newSaksn = GetNextNumber(AlistId);
            using (ISession session = _sf.OpenSession())
            {
                using (ITransaction transaction = session.BeginTransaction())
                {

                    try
                    {
                        var thisCase = session.Get<ArkivSak>(ACaseId);
                        if (thisCase != null)
                        {
                            ArkivSak newCase = new ArkivSak();
                            newCase.AlisteId = thisCase.AlisteId;
                            newCase.AntallDok = thisCase.AntallDok;
                            newCase.ArkivNøkkel = thisCase.ArkivNøkkel;
                            newCase.Avgradering = thisCase.Avgradering;
                            newCase.Gradering = thisCase.Gradering;
                            newCase.Hjemmel = thisCase.Hjemmel;
                            newCase.KryssRef = thisCase.KryssRef;
                            newCase.Saksansvarlig = thisCase.Saksansvarlig;
                            newCase.SaksAnsvId = thisCase.SaksAnsvId;
                            newCase.Saksdato = DateTime.Now;
                            newCase.Saksnummer = newSaksn;
                            newCase.SaksTittel = thisCase.SaksTittel;
                            newCase.SecondaryKey = thisCase.SecondaryKey;
                            newCase.SisteDok = thisCase.SisteDok;
                            newCase.Status = "B";
                            newCase.TilleggsInfo = thisCase.TilleggsInfo;
                            newCase.Utvalg = thisCase.Utvalg;

                            // Saved before the documents so the case exists in the session when
                            // their numbers are generated from its Saksnummer.
                            session.Save(newCase);

                            // Each copy is saved before the next one is numbered, and the numbers are
                            // read inside this transaction, so every copy gets its own.
                            foreach (Dokument doc in session.Query<Dokument>().Where(d => d.AListeId == thisCase.AlisteId.Id && d.SakNr == thisCase.Saksnummer).ToList())
                            {
                                Dokument newDoc = CreateNewDoc(session, newCase, doc);
                                // Saving first assigns newDoc.ID, which the file name below is
                                // built from; the new Navn is then written when the transaction
                                // commits.
                                session.Save(newDoc);
                                newDoc.Navn = GenerateFileName(doc.Navn, newDoc.ID);
                                // The copy is made under the new seven-digit name, so the new
                                // document points at a file of its own.
                                MakeFileCopy(doc.Navn, newDoc.Navn);
                            }

                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure during the copy rolls the database work back and reports -1
                        // with the exception message.
                        result.ResultCode = -1;
                        result.ResultMessage = ex.Message;
                        transaction.Rollback();
                    }

                }

            }
            return result;
        }

        public void ShowProgressWindows()
        {
            ProgressWindow pw = new ProgressWindow();
            pw.ShowWorkProgress("test", "test2");
            pw.Show();
        }

        /// <summary>
        /// Copies the document's fields into a new entity, giving it a new serial number, a
        /// document number under the new case and the current two-digit year; Navn is the old name
        /// until ReopenCase renames it after saving.
        /// </summary>
        Dokument CreateNewDoc(ISession session, ArkivSak newSak, Dokument doc)
        {
            Dokument newDoc = new Dokument();
            newDoc.AListeId = doc.AListeId;
            newDoc.Avgradering = doc.Avgradering;
            newDoc.A_Adresse = doc.A_Adresse;
            newDoc.A_Email = doc.A_Email;
            newDoc.A_Navn = doc.A_Navn;
            newDoc.A_Postnummer = doc.A_Postnummer;
            newDoc.A_Telefon = doc.A_Telefon;
            newDoc.Beskrivelse = doc.Beskrivelse;
            newDoc.Dato = doc.Dato;
            newDoc.DokLøpeNr = GenerateLopenr(session, doc.AListeId);
            newDoc.DokType = doc.DokType;
            newDoc.DokumentNr = GenerateDocNr(session, doc.AListeId, newSak.Saksnummer);
            newDoc.DType = doc.DType;
            newDoc.Gradering = doc.Gradering;
            newDoc.Hjemmel = doc.Hjemmel;
            newDoc.JournalDato = doc.JournalDato;
            newDoc.JournalEnhet = doc.JournalEnhet;
            newDoc.LøpeÅr = DateTime.Now.ToString("yy");
            newDoc.Navn = doc.Navn;
            newDoc.NøkkelOrd1 = doc.NøkkelOrd1;
            newDoc.NøkkelOrd2 = doc.NøkkelOrd2;
            newDoc.Ref = doc.Ref;
            newDoc.SakNr = newSak.Saksnummer;
            newDoc.SaksBehandler = doc.SaksBehandler;
            newDoc.Status = doc.Status;
            newDoc.Template_ID = doc.Template_ID;
            newDoc.TilleggsInfo = doc.TilleggsInfo;
            newDoc.UtvSaknr = doc.UtvSaknr;
            newDoc.YoursRef = doc.YoursRef;

            // Recipients are copied into new AvsMot objects and added through AddMottaker, so the
            // new document does not share recipient instances with the original.
            foreach (AvsMot mottaker in doc.Mottakere)
            {
                AvsMot newMottaker = new AvsMot();
                newMottaker.Epost = mottaker.Epost;
                newMottaker.KopiMottaker = mottaker.KopiMottaker;
                newMottaker.MainReceiver = mottaker.MainReceiver;
                newMottaker.Mobil = mottaker.Mobil;
                newMottaker.Navn = mottaker.Navn;
                newMottaker.Postadresse = mottaker.Postadresse;
                newMottaker.Postnr = mottaker.Postnr;
                newMottaker.Poststed = mottaker.Poststed;
                newMottaker.Telefon = mottaker.Telefon;
                newDoc.AddMottaker(newMottaker);
            }

            return newDoc;
        }

        #endregion



        /// <summary>
        /// Passes the archive's linked series id to the helper, which is 0 when the archive is not
        /// linked.
        /// </summary>
        public LabSakResult CloseCase(int AlisteId, int ACaseId)
        {
            CaseHelper ch = new CaseHelper(_sf, _qh, GetConnection(), _LabSakSettings);
            return ch.CloseCase(AlisteId, ACaseId, GetLinkedDocumasterSerieIdInternal(AlisteId));
        }

        /// <summary>
        /// Returns the default result without uploading when the case does not exist or its archive
        /// has no linked series; otherwise the upload outcome is mapped to 0/"Success" or -1.
        /// </summary>
        public LabSakResult WriteCase(int aCaseId, string admUnit)
        {
            LabSakResult result = new LabSakResult();
            using (ISession session = _sf.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    ArkivSak aktiveSak = session.Get<ArkivSak>(aCaseId);
                    if (aktiveSak != null)
                    {
                        long serieId = GetLinkedDocumasterSerieIdInternal(aktiveSak.AlisteId.Id);
                        if (serieId == 0) return result;


                        if (_DocumasterWrapper.UploadArchiveCase(aktiveSak, admUnit, serieId))
                        {
                            result.ResultCode = 0;
                            result.ResultMessage = "Success";
                        }
                        else
                        {
                            result.ResultCode = -1;
                            result.ResultMessage = "Upload case file failed, see log for more information";
                        }

                    }
                }
            }
            return result;
        }

        public void ReadAndProcessQue()
        {
            if (_qh == null)
            {
                return;
            }
            // Processing runs on the shared connection, which is opened here if it is closed.
            _qh.ProcessQue(GetConnection());
        }

        /// <summary>
        /// Reports 1 when the document is processed and -100 with the message on any exception,
        /// including an unlinked archive; if the queue handler was not created in Init, the call on
        /// _qh throws and is also reported as -100.
        /// </summary>
        public LabSakResult UploadDocument(int docId, int arkivId)
        {
            LabSakResult result = new LabSakResult();
            try
            {
                long serieId = GetLinkedDocumasterSerieIdInternal(arkivId);
                if (serieId == 0)
                    throw new Exception("arkiv er ikke koblet til Documaster serie");

                DocumasterIntegration.Document document = new DocumasterIntegration.Document() { AlisteId = arkivId, DocumasterSerieId = serieId, DokId = docId };
                // When ProcessDocument returns false the result keeps its default values.
                if (_qh.ProcessDocument(document))
                {
                    result.ResultCode = 1;
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = -100;
                result.ResultMessage = "En uventet feil oppstod: " + ex.Message;
            }
            return result;
        }

        public void OpenSettingsWindow()
        {
            CaseHelper ch = new CaseHelper(_sf, _qh, GetConnection(), _LabSakSettings);
            MainWindow mw = new MainWindow(_DocumasterWrapper, _LabSakSettings, ch, _Notifier, _BaseUrl, _sw, _Settings.IdpServerUrl, _Settings.ExternalSystem);
            mw.SetSettingsValues(_Settings, _Archives);
            // ShowDialog returns a nullable bool; only an explicit true counts as confirmed.
            var dialogResult = mw.ShowDialog();
            if (dialogResult != null && dialogResult == true)
            {
                //Client changes, init new client
                Init(_LabSakSettings.LabSakConnectionString, _LabSakSettings.DocumentPath, _LabSakSettings.LabsakUserId, _LabSakSettings.LabsakUsername);
            }
        }

        public void OpenConfirmProtocolWindow()
        {
            ConfirmProtocolWindow cpw = new ConfirmProtocolWindow(_LabSakSettings, _qh, _Archives);
            // Init is called before ShowDialog so the window has its data when it is shown.
            cpw.Init();
            cpw.ShowDialog();
        }

        public void CheckColdCases()
        {
            CaseHelper ch = new CaseHelper(_sf, _qh, GetConnection(), _LabSakSettings);
            // The argument 0 is passed on to FetchCases as is; a non-empty result opens a modal
            // window and an empty one only shows a message.
            List<ArchiveCase> ListOfArchiveCases = ch.FetchCases(0);
            if (ListOfArchiveCases.Count > 0)
            {
                ColdCases cc = new ColdCases(ch, _Archives, _LabSakSettings);
                foreach (ArchiveCase ac in ListOfArchiveCases)
                {
                    // Each case goes into both lists, so the window opens with the filtered list
                    // equal to the full list.
                    cc.AllArchiveCases.Add(ac);
                    cc.FilteredArchiveCases.Add(ac);
                }
                cc.ShowDialog();
            }
            else
            {
                MessageBox.Show("Fant ingen arkivsaker");
            }
        }
    }
}

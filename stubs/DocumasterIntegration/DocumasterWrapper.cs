// Stand-in for the DocumasterWrapper of the DocumasterIntegration library: the calls to the archive
// web service. Each call is a JSON POST to {baseUrl}api/{customerId}/Documaster/{action}, signed with
// the archive user name and password (Basic), naming the archive server (DocumasterUrl) in its body,
// and answered with a DMServiceResponse.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using LabSakData.Entities;
using log4net;
using Newtonsoft.Json.Linq;
using Quanefen.Acta.DocumasterModels;

namespace DocumasterIntegration
{
    public class DocumasterWrapper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DocumasterWrapper));
        private readonly string _connectionString;
        private readonly string _username;
        private readonly string _password;
        private readonly string _url;
        private readonly string _documentPath;
        private readonly Guid _customerId;
        private readonly string _baseUrl;

        public DocumasterWrapper(string connectionString, string username, string password, string url, string documentPath, Notifier notifier, Guid customerId, string baseUrl)
        {
            _connectionString = connectionString;
            _username = username;
            _password = password;
            _url = url;
            _documentPath = documentPath;
            _customerId = customerId;
            _baseUrl = baseUrl;
        }

        public async Task<IEnumerable<DocumasterSerie>> GetSeries()
        {
            return await PostAsync<List<DocumasterSerie>>("GetSeries", new { }).ConfigureAwait(false);
        }

        /// <summary>Creates a series with the given title and answers it with its new id.</summary>
        public async Task<DocumasterSerie> CreateSerie(string title)
        {
            return await PostAsync<DocumasterSerie>("CreateSerie", new { Title = title }).ConfigureAwait(false);
        }

        /// <summary>Creates the case file in the series; false (and a log line) when the service refuses.</summary>
        public bool UploadArchiveCase(ArkivSak sak, string admUnit, long serieId)
        {
            try
            {
                Post<Guid>("UploadCase", new
                {
                    SerieId = serieId,
                    AdministrativeUnit = admUnit,
                    CaseNr = sak.Saksnummer,
                    Title = sak.SaksTittel,
                    ClassCode = sak.ArkivNøkkel,
                    CaseDate = sak.Saksdato,
                    Status = sak.Status,
                    CaseResponsible = sak.Saksansvarlig
                });
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("UploadArchiveCase {0}: {1}", sak.Saksnummer, ex.Message));
                return false;
            }
        }

        /// <summary>Sends a document with its file (Navn, in the document folder) to its case in the series.</summary>
        internal void UploadDocument(Dokument dokument, long serieId)
        {
            byte[] content = File.ReadAllBytes(Path.Combine(_documentPath, dokument.Navn));
            Post<Guid>("UploadDocument", new
            {
                SerieId = serieId,
                CaseNr = dokument.SakNr,
                DocumentNr = dokument.DokumentNr,
                Title = dokument.Beskrivelse,
                Date = dokument.Dato,
                FileName = dokument.Navn,
                Content = content
            });
        }

        /// <summary>
        /// Closes the case file and stores the archive's id of it in tbArkivSaker.DocumasterId, which
        /// marks the case as stored in the archive.
        /// </summary>
        internal void CloseCaseFile(ArkivSak sak)
        {
            Guid documasterId = Post<Guid>("CloseCase", new { SerieId = sak.AlisteId.DocumasterSerieId ?? 0, CaseNr = sak.Saksnummer });
            using (var con = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("UPDATE tbArkivSaker SET DocumasterId = @DocumasterId WHERE Id = @Id", con))
            {
                cmd.Parameters.AddWithValue("DocumasterId", documasterId);
                cmd.Parameters.AddWithValue("Id", sak.ID);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        internal void CloseMeetingCaseFile(int meetingId, long serieId)
        {
            Post<Guid>("CloseMeetingCase", new { SerieId = serieId, MeetingId = meetingId });
        }

        /// <summary>Blocks on the call; safe on a UI thread, since nothing inside resumes on it.</summary>
        private T Post<T>(string action, object body)
        {
            return PostAsync<T>(action, body).GetAwaiter().GetResult();
        }

        /// <summary>Throws on a failed status or an answer with HasError.</summary>
        private async Task<T> PostAsync<T>(string action, object body)
        {
            var json = JObject.FromObject(body);
            json["DocumasterUrl"] = _url;
            using (var client = new HttpClient { BaseAddress = new Uri(_baseUrl) })
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password)));
                using (var response = await client.PostAsJsonAsync("api/" + _customerId + "/Documaster/" + action, json).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var answer = await response.Content.ReadAsAsync<DMServiceResponse<T>>().ConfigureAwait(false);
                    if (answer.HasError)
                        throw new Exception(action + ": " + answer.ErrorMessage);
                    return answer.ResponseValue;
                }
            }
        }
    }
}

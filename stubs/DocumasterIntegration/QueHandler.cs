// Stand-in for the QueHandler of the DocumasterIntegration library: the queue of documents waiting
// for the archive (table DocumasterQue, on the connection the caller hands in) and the sending of
// documents and case files through a DocumasterWrapper made with the same settings.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using LabSakData.Entities;
using log4net;
using NHibernate;

namespace DocumasterIntegration
{
    public class QueHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(QueHandler));
        private readonly ISessionFactory _sf;
        private readonly DocumasterWrapper _wrapper;

        public QueHandler(string connectionString, ISessionFactory sf, string username, string password, string url, string documentPath, Notifier notifier, Guid customerId, string baseUrl)
        {
            _sf = sf;
            _wrapper = new DocumasterWrapper(connectionString, username, password, url, documentPath, notifier, customerId, baseUrl);
        }

        public void WriteToQue(SqlConnection con, DocumentRow row)
        {
            using (var cmd = new SqlCommand("INSERT INTO DocumasterQue (DocumasterQueId, AlisteId, DokId, CreatedByUserId, QueDate, DocumasterSerieId, RowInfo) " +
                                            "VALUES (@DocumasterQueId, @AlisteId, @DokId, @CreatedByUserId, @QueDate, @DocumasterSerieId, @RowInfo)", con))
            {
                cmd.Parameters.AddWithValue("DocumasterQueId", row.DocumasterQueId);
                cmd.Parameters.AddWithValue("AlisteId", row.AlisteId);
                cmd.Parameters.AddWithValue("DokId", row.DokId);
                cmd.Parameters.AddWithValue("CreatedByUserId", row.CreatedByUserId);
                cmd.Parameters.AddWithValue("QueDate", row.QueDate);
                cmd.Parameters.AddWithValue("DocumasterSerieId", row.DocumasterSerieId);
                cmd.Parameters.AddWithValue("RowInfo", (object)row.RowInfo ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Counts the waiting rows; 0 when the count does not answer within timeoutSeconds.</summary>
        public int TryPeek(SqlConnection con, int timeoutSeconds)
        {
            try
            {
                using (var cmd = new SqlCommand("SELECT COUNT(*) FROM DocumasterQue", con) { CommandTimeout = timeoutSeconds })
                {
                    return (int)cmd.ExecuteScalar();
                }
            }
            catch (SqlException ex)
            {
                _log.Warn("TryPeek: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Sends the waiting documents oldest first and deletes each row that was sent; a row that
        /// fails stays for the next pass.
        /// </summary>
        public void ProcessQue(SqlConnection con)
        {
            var rows = new List<DocumentRow>();
            using (var cmd = new SqlCommand("SELECT DocumasterQueId, AlisteId, DokId, CreatedByUserId, QueDate, DocumasterSerieId, RowInfo FROM DocumasterQue ORDER BY QueDate", con))
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    rows.Add(new DocumentRow
                    {
                        DocumasterQueId = (Guid)rdr["DocumasterQueId"],
                        AlisteId = (int)rdr["AlisteId"],
                        DokId = (int)rdr["DokId"],
                        CreatedByUserId = (int)rdr["CreatedByUserId"],
                        QueDate = (DateTime)rdr["QueDate"],
                        DocumasterSerieId = (long)rdr["DocumasterSerieId"],
                        RowInfo = rdr["RowInfo"] as string
                    });
                }
            }

            foreach (DocumentRow row in rows)
            {
                if (!ProcessDocument(row))
                    continue;
                using (var cmd = new SqlCommand("DELETE FROM DocumasterQue WHERE DocumasterQueId = @DocumasterQueId", con))
                {
                    cmd.Parameters.AddWithValue("DocumasterQueId", row.DocumasterQueId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Sends one document of tbDokumenter with its file; false (and a log line) when it fails.</summary>
        public bool ProcessDocument(Document document)
        {
            try
            {
                using (ISession session = _sf.OpenSession())
                {
                    Dokument dokument = session.Get<Dokument>(document.DokId);
                    if (dokument == null)
                        throw new Exception("no such document");
                    _wrapper.UploadDocument(dokument, document.DocumasterSerieId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("ProcessDocument {0}: {1}", document.DokId, ex.Message));
                return false;
            }
        }

        /// <summary>Closes the case file of a case whose documents have been sent.</summary>
        public bool CloseCasefile(ArkivSak sak)
        {
            try
            {
                _wrapper.CloseCaseFile(sak);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("CloseCasefile {0}: {1}", sak.Saksnummer, ex.Message));
                return false;
            }
        }

        /// <summary>Closes the case file of a meeting in the series of its archive list.</summary>
        public bool CloseMeetingCasefile(int alisteId, int meetingId)
        {
            try
            {
                using (ISession session = _sf.OpenSession())
                {
                    Arkiv arkiv = session.Get<Arkiv>(alisteId);
                    if (arkiv == null || !(arkiv.DocumasterSerieId > 0))
                        return false;
                    _wrapper.CloseMeetingCaseFile(meetingId, arkiv.DocumasterSerieId.Value);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("CloseMeetingCasefile {0}: {1}", meetingId, ex.Message));
                return false;
            }
        }
    }
}

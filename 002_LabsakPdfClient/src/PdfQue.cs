/*
 * Keeps a per-user queue of documents in tblPdfQue and turns each queued row into a PDF through
 * the PDF service, storing the result as a new numbered version in tbPdfDocuments. In ProcessQue,
 * each waiting row without a group is handled in turn. It is marked in progress, then its source
 * is read either from tbDokumenter or from the document folder, and it is converted only when its
 * checksum differs from the latest stored version. After a success the row is deleted. After a
 * failure it goes back to waiting with its retry count raised. CheckActiveRecords then resets rows
 * that have been in progress too long and deletes rows older than a day. Rows that share a group
 * go instead through ProcessGroupedDocsForMerging, which uploads each group and orders one merged
 * PDF sent by email. All methods share one OleDbConnection opened in the constructor.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using LabsakPdfClient.PdfService;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Forms;

namespace LabsakPdfClient
{
    public class PdfQue
    {
        /// <summary>
        /// Shared by every query in the class. ProcessFile, ProcessQue and
        /// ProcessGroupedDocsForMerging reopen it when its state is Closed. The other public
        /// methods use it as it is.
        /// </summary>
        private OleDbConnection _LabSakConnection;
        /// <summary>
        /// ProcessQue puts the queued file name straight after this value by string concatenation,
        /// so it needs a trailing separator. For example, "D:\\Data\\Document\\" plus "a.doc" gives
        /// "D:\\Data\\Document\\a.doc". The grouped path uses Path.Combine, which adds the
        /// separator itself.
        /// </summary>
        private string _DocumentPath = "";
        /// <summary>
        /// Filters LoadQue, ProcessGroupedDocsForMerging, CheckActiveRecords and ClearQue to one
        /// user's rows. ProcessQue overwrites it from the registry value LastLogin at the start of
        /// every pass, so later calls see that user.
        /// </summary>
        private int _UserId;
        private bool m_bIsSql;
        /// <summary>
        /// The logger is taken under the Program type, so entries from this class are written under
        /// the same logger name as the entry point.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Errors opening the connection are logged and swallowed, so an instance can exist with a
        /// closed or unusable connection. Later methods reopen it when its state is Closed; the
        /// document path and user id are kept before the connection is opened, so they hold then.
        /// </summary>
        public PdfQue(string ConnectionString,int UserId, string DocumentPath)
        {
            try
            {
                _DocumentPath = DocumentPath;
                _UserId = UserId;
                // Upper-casing makes the provider match ignore case, so a string containing
                // "sqloledb.1" also sets this flag.
                m_bIsSql = ConnectionString.ToUpper().Contains("SQLOLEDB.1");
                _LabSakConnection = new OleDbConnection(ConnectionString);
                _LabSakConnection.Open();
            }
            catch (Exception e)
            {
                log.Error(e.Message,e);
            }
        }

        /// <summary>
        /// Errors are logged and rethrown, so the caller's catch decides what happens. Inside
        /// ProcessQue's row loop, a failed delete ends the pass for the rows that remain.
        /// </summary>
        private void RemoveFromQue(Guid QueId)
        {
            try
            {
                // OLE DB binds parameters by position to the ? marks and ignores their names. In
                // this class the order of the AddWithValue calls is what has to match the order of
                // the marks.
                string sql = "DELETE FROM tblPdfQue WHERE Pk_QueId = ?";
                OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
                cmd.Parameters.AddWithValue("@QueId", QueId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Renders a file outside of the watched folder as a pdf
        /// </summary>
        /// <param name="Filename"></param>
        public void ProcessFile(string Filename)
        {
            try
            {
                // Does nothing while a ProcessQue pass is running, so the same row is not picked
                // up by both methods at once.
                if (!IsProcessing)
                {
                    log.Debug("Starting processing file: " + Filename);
                    if (_LabSakConnection.State == ConnectionState.Closed)
                        _LabSakConnection.Open();
                    // Matches only ungrouped waiting rows whose stored Filename equals the
                    // file-name part of the given path. For example, "C:\\in\\a.doc" is looked up
                    // as "a.doc". TOP 1 means at most one queued row is handled per call.
                    string sql = "SELECT TOP 1 * FROM tblPdfQue WHERE Questatus = 0 and GroupId = ? and Filename = ?";
                    OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
                    cmd.Parameters.AddWithValue("@GroupId", Guid.Empty);
                    cmd.Parameters.AddWithValue("@Filename", Path.GetFileName(Filename));
                    DataSet ds = new DataSet();
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(ds);
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // The row is marked in progress (status 1) before any work starts. If the
                        // process stops midway, CheckActiveRecords later finds it still at 1 and
                        // returns it to waiting.
                        Guid QueId = (Guid)ds.Tables[0].Rows[0]["PK_QueId"];
                        // Update que status
                        sql = "UPDATE tblPdfQue SET QueStatus = 1 WHERE PK_QueId = ?";
                        OleDbCommand cmd1 = new OleDbCommand(sql, _LabSakConnection);
                        cmd1.Parameters.AddWithValue("@QueId", QueId);
                        cmd1.ExecuteNonQuery();

                        int DocId = (int)ds.Tables[0].Rows[0]["DocId"];
                        int AlisteId = (int)ds.Tables[0].Rows[0]["AlisteId"];
                        string AKode = (string)ds.Tables[0].Rows[0]["AKode"];
                        string DocName = (string)ds.Tables[0].Rows[0]["DocName"];
                        int UserId = (int)ds.Tables[0].Rows[0]["AddedByUser"];
                        int RetryTimes = (int)ds.Tables[0].Rows[0]["RetryTimes"];
                        // Check if file is locked. skip if locked and update status
                            if (!IsFileLocked(new FileInfo(Filename)))
                            {
                                if (CreatePdf(Filename, DocId, AlisteId, AKode, DocName, UserId))
                                {
                                RemoveFromQue(QueId);
                                }
                                else
                                UpdateStatusAndRetryInfo(QueId, RetryTimes);
                            }
                            else
                            UpdateStatusAndRetryInfo(QueId, RetryTimes);
                    } 
                }
            }
            catch (Exception e)
            {
                // Any failure here, including a cast on a null column, is logged only at Debug
                // level and swallowed. A row already set to status 1 stays there until
                // CheckActiveRecords resets it.
                log.Debug(e.Message);
            }
        }

        /// <summary>
        /// Returns every row queued by the current user in any status or group, with no check that
        /// the connection is open. A null Filename, DocId or DateAdded makes the cast throw, and
        /// nothing in this method catches that.
        /// </summary>
        public List<QueData> LoadQue()
        {
            List<QueData> filenames = new List<QueData>();
            string sql = "SELECT DocId,Filename,DateAdded FROM tblPdfQue WHERE AddedByUser = " + _UserId;
            OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
            cmd.Parameters.AddWithValue("@GroupId", Guid.Empty);
            
            DataSet ds = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            adapter.Fill(ds);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                QueData data = new QueData();
                data.Filename = (string)dr["Filename"];
                data.DocId = (int)dr["DocId"];
                data.DateAdded = (DateTime)dr["DateAdded"];
                filenames.Add(data);
            }  
            return filenames;
        }

        /// <summary>
        /// Every waiting row with a non-empty GroupId becomes one merge-and-email order per group.
        /// Afterwards the rows of the group are deleted, unless the order failed: then they stay
        /// waiting and are ordered again on the next pass.
        /// </summary>
        public void ProcessGroupedDocsForMerging()
        {
            try
            {
                if (_LabSakConnection.State == ConnectionState.Closed)
                    _LabSakConnection.Open();

                // Order the grouped documents from que
                string sql = "SELECT * FROM tblPdfQue WHERE Questatus = 0 and GroupId <> ? and AddedByUser = " + _UserId + " Order by GroupId,ItemIndex";
                OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
                cmd.Parameters.AddWithValue("@GroupId", Guid.Empty);
                
                DataSet ds = new DataSet();
                OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                adapter.Fill(ds);
                var lookup = ds.Tables[0].AsEnumerable().ToLookup(x => x.Field<Guid>("GroupId"));
                foreach (var grouprows in lookup)
                {
                    log.Debug("Found docs to merge in que, doc count: " + grouprows.Count().ToString());
                    // Add all files to list of remotefileinfo
                    List < RemoteFileInfo > files = new List<RemoteFileInfo>();
                    // These two values are overwritten on every row, so the last row of the group
                    // decides where the merge is sent and where its files are read from.
                    bool DocInDatabase = false;
                    string EmailTo = "";
                    foreach (DataRow dr in grouprows)
                    {
                        DocInDatabase = (bool)dr["DocInDatabase"];
                        EmailTo = (string)dr["SendToEmail"];
                        RemoteFileInfo file = new RemoteFileInfo();
                        file.FileName = Path.Combine(_DocumentPath, (string)dr["Filename"]);
                        file.DocId = (int)dr["DocId"];
                        file.FileExtension = Path.GetExtension(file.FileName);
                        files.Add(file);
                    }
                    // Order merging with email to ourselves
                    if (EmailTo != "")
                    {
                        if (!OrderPdfByEmail(EmailTo, "Innkalling", files.ToArray(),DocInDatabase))
                        {
                            // Skips the deletes, so the group's rows remain at status 0 and are
                            // ordered again on the next call.
                            continue;
                        }
                    }
                    foreach (DataRow dr in grouprows)
                    {
                        RemoveFromQue((Guid)dr["Pk_QueId"]);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole pass. Groups after the failing one are handled on
                // the next call.
                log.Error("ProcessGroupedDocsForMerging: " + e.Message);
              
            }
        }

        /// <summary>
        /// Set and cleared only by ProcessQue; the finally block there clears it even when a pass
        /// throws. ProcessFile reads it to stay out while a pass runs.
        /// </summary>
        private bool IsProcessing =false;
        
        /// <summary>
        /// Gets the que and process them each by each
        /// </summary>
        public void ProcessQue()
        {
            try
            {
                if (!IsProcessing)
                {
                    // Set before the inner try, so the finally below is the one place that clears
                    // it again.
                    IsProcessing = true;
                    try
                    {
                        log.Debug("Start process que");
                        // Get current user 
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
                        key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Login Manager\\Settings");
                        if (key != null)
                        {
                            // An empty or non-numeric LastLogin makes int.Parse throw. The outer
                            // catch logs it, the finally clears IsProcessing, and no rows are
                            // handled in that pass.
                            _UserId = int.Parse((string)key.GetValue("LastLogin", ""));
                        }
                        log.Debug("User Id = " + _UserId);

                        if (_LabSakConnection.State == ConnectionState.Closed)
                            _LabSakConnection.Open();
                        // Get all the pdf que for the current user
                        string sql = "SELECT * FROM tblPdfQue WHERE Questatus = 0 and GroupId = ? and AddedByUser = " + _UserId;
                        OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
                        cmd.Parameters.AddWithValue("@GroupId", Guid.Empty);

                        DataSet ds = new DataSet();
                        OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                        adapter.Fill(ds);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                Guid QueId = (Guid)row["PK_QueId"];
                                // Update que status
                                sql = "UPDATE tblPdfQue SET QueStatus = 1 WHERE PK_QueId = ?";
                                OleDbCommand cmd1 = new OleDbCommand(sql, _LabSakConnection);
                                cmd1.Parameters.AddWithValue("@QueId", QueId);
                                // Status 1 is written before the conversion, so
                                // CheckActiveRecords, which runs at the end of this pass, can
                                // return stuck rows to waiting.
                                cmd1.ExecuteNonQuery();
                                // Get values
                                int DocId = (int)row["DocId"];
                                int AlisteId = (int)row["AlisteId"];
                                string AKode = (string)row["AKode"];
                                string DocName = (string)row["DocName"];
                                int UserId = (int)row["AddedByUser"];
                                int RetryTimes = (int)row["RetryTimes"];
                                bool DocInDatabase = (bool)row["DocInDatabase"];
                                if (DocInDatabase)
                                {
                                    // Read document from database
                                    byte[] docdata = GetDocData(DocId);
                                    // When GetDocData returns null, for example because the
                                    // document row is missing or unreadable, the queue row is
                                    // deleted, not retried.
                                    if (docdata != null)
                                    {
                                        if (CreatePdf(docdata, (string)row["Filename"], DocId, AlisteId, AKode, DocName, UserId))
                                        {
                                            RemoveFromQue(QueId);
                                        }
                                        else
                                            UpdateStatusAndRetryInfo(QueId, RetryTimes);
                                    }
                                    else
                                        RemoveFromQue(QueId);
                                }
                                else
                                {
                                    // Plain concatenation, so _DocumentPath must end with a
                                    // separator for the path to be valid.
                                    string FilePath = _DocumentPath +(string)row["Filename"];
                                    // Read from folder path, check if file is locked, if not create pdf
                                    if (!IsFileLocked(new FileInfo(FilePath)))
                                    {
                                        if (CreatePdf(FilePath, DocId, AlisteId, AKode, DocName, UserId))
                                        {
                                            RemoveFromQue(QueId);
                                        }
                                        else
                                            UpdateStatusAndRetryInfo(QueId, RetryTimes);
                                    }
                                    else
                                    {                                        
                                        // A locked or missing file counts as one more retry and is
                                        // picked up again on a later pass.
                                        UpdateStatusAndRetryInfo(QueId, RetryTimes);                                       
                                    }
                                }
                            }
                        }
                        // Check if there is active records that have been sitting there too long
                        CheckActiveRecords();
                    
                    }
                    finally
                    {
                        IsProcessing = false;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ProcessQue= " + e.Message);
            }
        }

        /// <summary>
        /// Returns null on any error, including a missing row, because Read() returning false makes
        /// GetBytes throw; the reader is closed then too. Callers treat null as "no data".
        /// </summary>
        private byte[] GetDocData(int docId)
        {
            try
            {
                string sql = "SELECT DocData FROM tbDokumenter WHERE Id = ?";
                OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
                cmd.Parameters.AddWithValue("@DocId", docId);
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    // Calling GetBytes with a null buffer returns the field's total length, which
                    // sizes the array. The second call then copies the bytes. For example, a
                    // 2048-byte document gives a 2048-byte array that is filled in one call.
                    byte[] data = new byte[reader.GetBytes(0, 0, null, 0, Int32.MaxValue)];
                    reader.GetBytes(0, 0, data, 0, data.Length);
                    reader.Close();
                    return data;
                }
            }
            catch (Exception e)
            {
                log.Error("GetDocData: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Does two cleanups for the current user. First, rows stuck in progress are returned to
        /// waiting. Second, rows added more than a day ago are deleted whatever their status.
        /// Errors are logged and swallowed.
        /// </summary>
        private void CheckActiveRecords()
        {
            try
            {
                string sql = "SELECT * FROM tblPdfQue WHERE Questatus = 1 and AddedByUser = " + _UserId;
                OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
                DataSet ds = new DataSet();
                OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                adapter.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // check the last processed date
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // A row in progress that has never been stamped with LastProcessed counts
                        // as stale at once and is reset.
                        if (!dr["LastProcessed"].Equals(DBNull.Value))
                        {
                            DateTime lastproc = (DateTime)dr["LastProcessed"];
                            // Allow for 30 min processing
                            var compareDate = lastproc.AddMinutes(30);
                            if (compareDate.CompareTo(DateTime.Now)<0)                                
                                UpdateStatusAndRetryInfo((Guid)dr["PK_QueId"], (int)dr["RetryTimes"]);                                
                        }
                        else
                        {                            
                        UpdateStatusAndRetryInfo((Guid)dr["PK_QueId"], (int)dr["RetryTimes"]);
                        }
                    }
                }
                // Clear pdf documents not created after 24 hours from que 
                sql = "SELECT * FROM tblPdfQue WHERE AddedByUser = " + _UserId + " AND DateAdded < ?";
                OleDbCommand cmd1 = new OleDbCommand(sql, _LabSakConnection);
                // The cutoff is one day before now, passed as text in "yyyy-MM-dd HH:mm:ss" form,
                // and the provider converts it for the comparison with DateAdded.
                cmd1.Parameters.AddWithValue("DateValue", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
                DataSet ds1 = new DataSet();
                OleDbDataAdapter adapter1 = new OleDbDataAdapter(cmd1);
                adapter1.Fill(ds1);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds1.Tables[0].Rows)
                    {
                        RemoveFromQue((Guid)dr["PK_QueId"]);                      
                    }

                }
            }
            catch (Exception e)
            {
                log.Error("CheckActiveRecords " + e.Message);                
            }
        }

        /// <summary>
        /// Returns a row to waiting (status 0) so the next ProcessQue pass takes it again. It
        /// writes the retry count plus one, for example 2 becomes 3, and stamps LastProcessed with
        /// the current time. Failures are only logged, so the row can stay at status 1 until
        /// CheckActiveRecords resets it.
        /// </summary>
        private void UpdateStatusAndRetryInfo(Guid QueId,int RetryTimes)
        {
            try
            {
                RetryTimes++;
                string sql = "UPDATE tblPdfQue SET QueStatus = 0, RetryTimes = ?, LastProcessed = ? WHERE Pk_QueId = ?";
                OleDbCommand cmd1 = new OleDbCommand(sql, _LabSakConnection);
                cmd1.Parameters.AddWithValue("@RetryTimes", RetryTimes);
                cmd1.Parameters.AddWithValue("@LastProcessed", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd1.Parameters.AddWithValue("@QueId", QueId);
                cmd1.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Error("UpdateStatusAndRetryInfo " + ex.Message);
            }
        }

        /// <summary>
        /// Check if file can get access
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                //Don't change FileAccess to ReadWrite, for read-only files it will throw an exception
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                log.Info("File is locked: " + file.FullName);
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Compares the checksum of the given bytes with the one stored on the latest PDF version
        /// of the document. With no stored version, the stored side is the empty string. The new
        /// checksum is returned through filechecksum so it can be saved with the new version.
        /// </summary>
        private bool FileHasChanged(int DocId, byte[] filedata, out string filechecksum)
        {
            string CurrentChecksum = GetCurrentCheckSum(DocId);
            filechecksum = FileChecksum.GenerateChecksum(new MemoryStream(filedata));
            return  (CurrentChecksum != filechecksum);            
        }
        /// <summary>
        /// Computes the checksum from the stream as it is passed in. The path-based CreatePdf sets
        /// Position back to 0 afterwards, before the same stream is uploaded.
        /// </summary>
        private bool FileHasChanged(int DocId, FileStream fs, out string filechecksum)
        {
            string CurrentChecksum = GetCurrentCheckSum(DocId);
            filechecksum = FileChecksum.GenerateChecksum(fs);
            return (CurrentChecksum != filechecksum);
        }

        /// <summary>
        /// Deletes every queue row of the current user in any status or group. It does not reopen
        /// the connection, and errors are only logged.
        /// </summary>
        public void ClearQue()
        {
            try
            {
                OleDbCommand cmd = new OleDbCommand("DELETE FROM tblPdfQue WHERE AddedByUser=?", _LabSakConnection);
                cmd.Parameters.AddWithValue("AddedByUser", _UserId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
        }

        /// <summary>
        /// Create pdf from filedata
        /// </summary>
        /// <param name="Filedata"></param>
        /// <param name="Filename"></param>
        /// <param name="DocId"></param>
        /// <param name="AlisteId"></param>
        /// <param name="AKode"></param>
        /// <param name="DocumentName"></param>
        /// <param name="UserId"></param>
        public bool CreatePdf(byte[] Filedata, string Filename, int DocId, int AlisteId,string AKode, string DocumentName, int UserId)
        {
            bool ok = false;
            try
            {
                IPdfService client = new PdfServiceClient();
                string filechecksum = "";
                RemoteFileInfo fileinfo = new RemoteFileInfo();
                fileinfo.FileName = Filename;
                fileinfo.Length = Filedata.Length;
                fileinfo.FileByteStream = new MemoryStream(Filedata);
                fileinfo.FileExtension = Path.GetExtension(Filename);
                log.Info("Filelength: " + Filedata.Length);
                if (FileHasChanged(DocId, Filedata, out filechecksum))
                {
                    OrderResponse pdf = client.OrderPdfConversion(fileinfo);
                    if (pdf.OrderId != Guid.Empty)
                    {
                        log.Info("PdfLength: " + pdf.PdfDocument.Length);
                        
                        ok = WritePdfToDatabase(pdf.PdfDocument, DocId, AlisteId, DocumentName, UserId, filechecksum);                            
                        log.Info("Opprettet pdf - " + DocumentName);
                        
                    }
                    else
                        log.Info("Feil i konvertering til pdf: " + pdf.OrderMessage);
                }
                else
                    ok = true;
                ((ICommunicationObject)client).Close();
            }
            catch (Exception ex)
            {
                log.Debug(ex.Message);
            }
            return ok;
        }
        
        /// <summary>
        /// Uploads each file, from the document folder or with DocInDatabase from tbDokumenter, and
        /// orders the uploads merged into one pdf mailed to EmailTo. A file that can't be read is
        /// left out; with none uploaded no order is placed, and the result is false.
        /// </summary>
        public bool OrderPdfByEmail(string EmailTo, string Filename, RemoteFileInfo[] filestomerge,bool DocInDatabase)
        {
            bool ok = false;
            try
            {
                IPdfService client = new PdfServiceClient();
                List<RemoteSimpleFileInfo> Filelist = new List<RemoteSimpleFileInfo>();
                PdfMergeJob job = new PdfMergeJob();
                job.SendEmail = true;
                job.Email = EmailTo;
                job.FileFriendlyName = Filename;
                
                foreach (RemoteFileInfo fileinfo in filestomerge)
                {
                    if (DocInDatabase)
                    {
                        byte[] Filedata = GetDocData(fileinfo.DocId);
                        if (Filedata != null)
                        {
                            fileinfo.FileByteStream = new MemoryStream(Filedata);
                            RemoteSimpleFileInfo1 filename = client.UploadMergeFile(fileinfo);
                            // An empty name back from the upload means it was not accepted, so
                            // that file is left out of the merge.
                            if (filename.FileName != "")
                                Filelist.Add(new RemoteSimpleFileInfo { FileName = filename.FileName });
                        }
                    }
                    else
                    {
                        if (File.Exists(fileinfo.FileName))
                        {
                            // The stream is closed when this block ends, so each upload has to
                            // finish inside it.
                            using (FileStream fs = new FileStream(fileinfo.FileName, FileMode.Open, FileAccess.Read))
                            {
                                fileinfo.FileByteStream = fs;
                                // Vi må bruke en egen method for store filer
                                RemoteSimpleFileInfo1 filename = client.UploadMergeFile(fileinfo);
                                if (filename.FileName != "")
                                    Filelist.Add(new RemoteSimpleFileInfo { FileName = filename.FileName });
                            }                           
                        }
                        else
                        {
                            log.Error("OrderpdfByEmail- File does not exist: " + fileinfo.FileName);
                        }
                    }
                }
                job.Fileinfos = Filelist.ToArray();
                // With nothing uploaded no order is placed, and ok stays false.
                if (Filelist.Count > 0)
                {
                    OrderResponse pdf = client.OrderPdfConversions(job);
                    if (pdf.OrderMessage == "alt ok")
                        ok = true;
                }
                ((ICommunicationObject)client).Close();
            }
            catch (Exception ex)
            {
                log.Error("OrderPdfByEmail " +ex.Message);
            }
            return ok;
        }
    

        /// <summary>
        /// Create pdf from filepath
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="DocId"></param>
        /// <param name="AlisteId"></param>
        /// <param name="AKode"></param>
        /// <param name="DocumentName"></param>
        /// <param name="UserId"></param>
        public bool CreatePdf(string Filename, int DocId, int AlisteId, string AKode, string DocumentName, int UserId)
        {
            bool ok = false;
            try
            {
                IPdfService client = new PdfServiceClient();
                
                RemoteFileInfo fileinfo = new RemoteFileInfo();

                using (System.IO.FileStream fs = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    FileInfo fileInf = new System.IO.FileInfo(Filename);
                    fileinfo.FileName = System.IO.Path.GetFileName(Filename);                   
                    fileinfo.Length = fileInf.Length;
                    fileinfo.FileByteStream = fs;
                    fileinfo.FileExtension = Path.GetExtension(Filename);                
                    log.Info("Filelength: " + fs.Length);
                    string filechecksum = "";
                    if (FileHasChanged(DocId, fs, out filechecksum))
                    {
                        // The checksum step has already read from the stream. Rewinding makes the
                        // upload send the file from its first byte.
                        fs.Position = 0;
                        OrderResponse pdf = client.OrderPdfConversion(fileinfo);
                        if (pdf.OrderId != Guid.Empty)
                        {
                            log.Info("PdfLength: " + pdf.PdfDocument.Length);
                            ok = WritePdfToDatabase(pdf.PdfDocument, DocId, AlisteId, DocumentName, UserId,filechecksum);
                            if (ok)
                                log.Info("Opprettet pdf - " + DocumentName);
                        }
                        else
                            log.Info("Feil i konvertering til pdf: " + pdf.OrderMessage);
                    }
                    else
                        ok = true;
                }
                ((ICommunicationObject)client).Close();
            }
            catch (Exception ex)
            {
                log.Debug(ex.Message);
            }
            return ok;
        }

        /// <summary>
        /// Returns the highest stored version number for the document, or 0 when none exists. For
        /// example, versions 1, 2 and 3 give 3, and WritePdfToDatabase then writes 4. With no rows,
        /// MAX yields a null value, which is turned into 0 here.
        /// </summary>
        private int GetCurrentVersion(int DocId)
        {
            int Version = 0;
            string sql = "SELECT MAX(Version) FROM tbPdfDocuments WHERE DocId = ?";
            OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
            cmd.Parameters.AddWithValue("@DocId", DocId);
            object o = cmd.ExecuteScalar();
            if (o != null)
                if (o != DBNull.Value)
                    Version = (int)o;
            return Version;

        }
        /// <summary>
        /// Returns the checksum saved with the highest version of the document, or the empty string
        /// when there is none or it is null.
        /// </summary>
        private string GetCurrentCheckSum(int DocId)
        {
            string CheckSum = "";
            string sql = "SELECT TOP 1 Checksum FROM tbPdfDocuments WHERE DocId = ? ORDER BY Version Desc";
            OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
            cmd.Parameters.AddWithValue("@DocId", DocId);
            object o = cmd.ExecuteScalar();
            if (o != null)
                if (o != DBNull.Value)
                    CheckSum = (string)o;
            return CheckSum;

        }

        /// <summary>
        /// Add the newly created pdf document into the database
        /// </summary>
        /// <param name="pdfdoc"></param>
        /// <param name="DocId"></param>
        /// <param name="AlisteId"></param>
        /// <param name="DocumentName"></param>
        /// <param name="UserId"></param>
        /// <param name="checksum"></param>
        /// <returns>bool</returns>
        private bool WritePdfToDatabase(byte[] pdfdoc, int DocId, int AlisteId, string DocumentName, int UserId,string checksum)
        {
            bool ok = false;
            try
            {
                int version = GetCurrentVersion(DocId);
                version++;
                string sql = "INSERT INTO tbPdfDocuments (PK_PdfId,DocId,AlisteId,Version,DocName,DocData,CreatedUserId, CreatedDateTime,Checksum) VALUES(?,?,?,?,?,?,?,?,?)";
                OleDbCommand cmd = new OleDbCommand(sql, _LabSakConnection);
                cmd.Parameters.AddWithValue("@Pk_PdfId", Guid.NewGuid());
                cmd.Parameters.AddWithValue("@DocId", DocId);
                cmd.Parameters.AddWithValue("@AlisteId", AlisteId);
                cmd.Parameters.AddWithValue("@Version", version);
                cmd.Parameters.AddWithValue("@DocName", DocumentName);
                cmd.Parameters.AddWithValue("@DocData", pdfdoc);
                cmd.Parameters.AddWithValue("@CreatedUserId", UserId);
                cmd.Parameters.AddWithValue("@CreatedDateTime", DateTime.Now);
                cmd.Parameters.AddWithValue("@Checksum", checksum);
                cmd.ExecuteNonQuery();
                ok = true;
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                throw;
            }
            return ok;
        }
    }
}

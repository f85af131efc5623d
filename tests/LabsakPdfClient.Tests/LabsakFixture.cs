using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using MySqlConnector;
using Xunit;

namespace LabsakPdfClient.Tests
{
    /// <summary>
    /// Points the registry settings at the test database (made by 002_LabsakPdfClient/sql/setup-db.sh
    /// labsak_test) and a fresh document folder, and runs the PDF service stand-in for the tests.
    /// </summary>
    public class LabsakFixture : IDisposable
    {
        public const int UserId = 7;
        public const string SettingsKey = @"HKEY_CURRENT_USER\Software\Fenlatia Data AS\LabOra Saksbehandler\Settings";
        public const string LoginKey = @"HKEY_CURRENT_USER\Software\Fenlatia Data AS\LabOra Login Manager\Settings";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "labsak-tests");
        private readonly Process service;

        public LabsakFixture()
        {
            Directory.CreateDirectory(Root);
            // The trailing slash matters: the settings tests expect the document path to come out
            // as this value followed by Document and a backslash.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Fenlatia Data AS\LabOra Saksbehandler\Paths", "ServerPath", Root + "/");
            Registry.SetValue(SettingsKey, "Provider", "SQLOLEDB.1");
            Registry.SetValue(SettingsKey, "DataSource", "127.0.0.1");
            Registry.SetValue(SettingsKey, "Catalog", "labsak_test");
            Registry.SetValue(SettingsKey, "StoreDocumentsInDatabase", "NO");
            // The queue tests add rows for this user id, and ProgramSettings reads it back from
            // here as the current user.
            Registry.SetValue(LoginKey, "LastLogin", UserId.ToString());
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "LabsakPdfClient.Tests"), Path.Combine("stubs", "PdfService")), "PdfService.exe");
            // Running the service in Root makes its relative pickup folder the same folder as
            // PickupFolder.
            service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Root });
            // Polls port 8733 up to 100 times, 200 ms apart, which is about 20 seconds. If the
            // port never answers, the loop just ends and the tests run anyway.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("localhost", 8733).Close(); break; }
                catch (SocketException) { Thread.Sleep(200); }
            }
        }

        public string DocumentFolder { get { return Path.Combine(Root, "Document"); } }
        public string PickupFolder { get { return Path.Combine(Root, "pickup"); } }

        public void Reset()
        {
            foreach (string folder in new[] { DocumentFolder, PickupFolder })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            // Clears every row of the three tables, not only this user's, so no test sees rows
            // left by another.
            Exec("DELETE FROM tblPdfQue; DELETE FROM tbPdfDocuments; DELETE FROM tbDokumenter");
        }

        /// <summary>
        /// The placeholders are positional, so the values must keep the column order. ItemIndex
        /// reuses docId, group defaults to Guid.Empty, and a null lastProcessed is stored as NULL.
        /// </summary>
        public Guid AddRow(int user, string filename, int docId, Guid group = default(Guid), bool inDatabase = false, int status = 0, DateTime? added = null, DateTime? lastProcessed = null, string email = "")
        {
            Guid id = Guid.NewGuid();
            Exec("INSERT INTO tblPdfQue (PK_QueId,DocId,AlisteId,AKode,DocName,Filename,AddedByUser,DateAdded,QueStatus,LastProcessed,GroupId,ItemIndex,DocInDatabase,SendToEmail) VALUES (?,?,3,'A','Dok " + docId + "',?,?,?,?,?,?,?,?,?)",
                id, docId, filename, user, added ?? DateTime.Now, status, lastProcessed, group, docId, inDatabase, email);
            return id;
        }

        /// <summary>
        /// Opens a fresh connection for each call and adds each value as an unnamed parameter, in
        /// order. Returns the first column of the first row, or null when there is no row.
        /// </summary>
        public object Scalar(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;Database=labsak_test;User Id=labora;Password=<password>"))
            {
                connection.Open();
                MySqlCommand command = new MySqlCommand(sql, connection);
                foreach (object value in values)
                    command.Parameters.Add(new MySqlParameter { Value = value });
                return command.ExecuteScalar();
            }
        }

        public void Exec(string sql, params object[] values)
        {
            Scalar(sql, values);
        }

        public void Dispose()
        {
            service.Kill();
        }
    }

    [CollectionDefinition("Labsak")]
    public class LabsakCollection : ICollectionFixture<LabsakFixture>
    {
    }
}

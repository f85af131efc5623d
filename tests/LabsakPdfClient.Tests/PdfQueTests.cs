using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MySqlConnector;
using Xunit;

namespace LabsakPdfClient.Tests
{
    [Collection("Labsak")]
    public class PdfQueTests
    {
        private readonly LabsakFixture db;

        public PdfQueTests(LabsakFixture fixture)
        {
            db = fixture;
            db.Reset();
        }

        // Joined as fPdfClient joins it.
        private static PdfQue NewQue()
        {
            ProgramSettings settings = new ProgramSettings();
            return new PdfQue(settings.LabSakConnectionString, settings.UserId, settings.DocumentPath);
        }

        private string WriteDocument(string name, string text)
        {
            string path = Path.Combine(db.DocumentFolder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// COUNT and MAX come back as whatever integer type the driver picks, so converting to long
        /// lets the asserts compare against plain numbers.
        /// </summary>
        private long Count(string sql, params object[] values)
        {
            return Convert.ToInt64(db.Scalar(sql, values));
        }

        [Fact]
        public void MainWindowListsTheQueueOfTheLastLoginUserOnly()
        {
            db.AddRow(LabsakFixture.UserId, "mitt.txt", 1);
            // This row belongs to another user and must not be listed.
            db.AddRow(LabsakFixture.UserId + 1, "annens.txt", 2);
            using (fPdfClient form = new fPdfClient())
            {
                // Searches all nested controls by name. Single fails the test unless exactly one
                // list view matches. Each item's text is the row's file name.
                ListView list = (ListView)form.Controls.Find("lvQue", true).Single();
                Assert.Equal(new[] { "mitt.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void ClearQueDeletesOnlyTheCurrentUsersRows()
        {
            db.AddRow(LabsakFixture.UserId, "a.txt", 1);
            // A grouped row that is already claimed (status 1) is removed too, and only the other
            // user's row is left.
            db.AddRow(LabsakFixture.UserId, "b.txt", 2, Guid.NewGuid(), status: 1);
            db.AddRow(LabsakFixture.UserId + 1, "c.txt", 3);
            NewQue().ClearQue();
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblPdfQue WHERE AddedByUser = ?", LabsakFixture.UserId));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblPdfQue"));
        }

        [Fact]
        public void WaitingFileBecomesTheNextVersionUnlessItIsUnchanged()
        {
            string path = WriteDocument("brev.txt", "Første utgave");
            string checksum;
            // The expected checksum is the SHA-256 of the file bytes as uppercase hex, which is
            // what BitConverter gives once the dashes are stripped.
            using (SHA256 sha = SHA256.Create())
                checksum = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
            PdfQue que = NewQue();
            db.AddRow(LabsakFixture.UserId, "brev.txt", 11);
            que.ProcessQue();
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblPdfQue"));
            Assert.Equal(checksum, db.Scalar("SELECT Checksum FROM tbPdfDocuments WHERE DocId = 11 AND Version = 1"));
            // The stored data must start with the PDF header bytes.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString((byte[])db.Scalar("SELECT DocData FROM tbPdfDocuments WHERE DocId = 11"), 0, 4));

            // Same file, same content: the queue row is still removed, but no second version is
            // stored.
            db.AddRow(LabsakFixture.UserId, "brev.txt", 11);
            que.ProcessQue();
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblPdfQue"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tbPdfDocuments"));

            // New content gives a different checksum, so the same DocId gets Version 2.
            WriteDocument("brev.txt", "Andre utgave");
            db.AddRow(LabsakFixture.UserId, "brev.txt", 11);
            que.ProcessQue();
            Assert.Equal(2, Count("SELECT MAX(Version) FROM tbPdfDocuments WHERE DocId = 11"));
        }

        [Fact]
        public void QueMadeWhileTheDatabaseIsUnreachableWorksTheFolderOnceItIsBack()
        {
            WriteDocument("senere.txt", "Kom senere");
            db.AddRow(LabsakFixture.UserId, "senere.txt", 13);
            ProgramSettings settings = new ProgramSettings();
            // A pool of one connection, held here, so the queue's first Open times out.
            string pool = ";Maximum Pool Size=1;Connection Timeout=1";
            PdfQue que;
            using (MySqlConnection busy = new MySqlConnection("Server=127.0.0.1;Database=labsak_test;User Id=labora;Password=<password>" + pool))
            {
                busy.Open();
                // PdfQue is built while the only pooled connection is busy. The using block ends
                // before ProcessQue, and the test expects the row to be converted then, so the
                // queue must not give up on the database after its first failed open.
                que = new PdfQue(settings.LabSakConnectionString + pool, settings.UserId, settings.DocumentPath);
            }
            que.ProcessQue();
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tbPdfDocuments WHERE DocId = 13"));
        }

        [Fact]
        public void LockedFileGoesBackToWaitingWithOneMoreRetry()
        {
            string path = WriteDocument("opptatt.txt", "I bruk");
            db.AddRow(LabsakFixture.UserId, "opptatt.txt", 12);
            // FileShare.None keeps the file locked for the whole pass, so the queue cannot read
            // it.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                NewQue().ProcessQue();
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tbPdfDocuments"));
            // The failed row is released rather than dropped: its status goes back to 0,
            // RetryTimes counts up once and LastProcessed is set.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblPdfQue WHERE QueStatus = 0 AND RetryTimes = 1 AND LastProcessed IS NOT NULL"));
        }

        [Fact]
        public void DatabaseHeldDocumentIsConvertedAndOneWithoutDataIsDropped()
        {
            // Row 21 holds the document bytes and row 22 has NULL data. Both queue rows name them
            // by DocId with inDatabase set.
            db.Exec("INSERT INTO tbDokumenter (Id, DocData) VALUES (21, ?), (22, NULL)", Encoding.UTF8.GetBytes("Notat fra databasen"));
            db.AddRow(LabsakFixture.UserId, "notat.txt", 21, inDatabase: true);
            db.AddRow(LabsakFixture.UserId, "tom.txt", 22, inDatabase: true);
            NewQue().ProcessQue();
            // Both queue rows are gone, but only row 21 produced a PDF.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblPdfQue"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tbPdfDocuments WHERE DocId = 21 AND Version = 1"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tbPdfDocuments"));
        }

        [Fact]
        public void PassReleasesRowsClaimedTooLongAndDeletesRowsOlderThanADay()
        {
            // Rows claimed 40 minutes ago or never stamped are released with one retry. A row
            // claimed 10 minutes ago stays claimed, so the time limit lies between those two ages.
            Guid stale = db.AddRow(LabsakFixture.UserId, "a.txt", 31, status: 1, lastProcessed: DateTime.Now.AddMinutes(-40));
            Guid never = db.AddRow(LabsakFixture.UserId, "b.txt", 32, status: 1);
            Guid recent = db.AddRow(LabsakFixture.UserId, "c.txt", 33, status: 1, lastProcessed: DateTime.Now.AddMinutes(-10));
            // Added two days ago by this user, this is the only row deleted, which leaves 4 of 5.
            // The same age from another user, in the next row, is left untouched.
            db.AddRow(LabsakFixture.UserId, "d.txt", 34, status: 1, added: DateTime.Now.AddDays(-2), lastProcessed: DateTime.Now);
            Guid othersOld = db.AddRow(LabsakFixture.UserId + 1, "e.txt", 35, status: 1, added: DateTime.Now.AddDays(-2), lastProcessed: DateTime.Now);
            NewQue().ProcessQue();
            // CONCAT gives status and retries joined by a slash, for example 0/1 for a released
            // row.
            string state = "SELECT CONCAT(QueStatus, '/', RetryTimes) FROM tblPdfQue WHERE PK_QueId = ?";
            Assert.Equal("0/1", db.Scalar(state, stale));
            Assert.Equal("0/1", db.Scalar(state, never));
            Assert.Equal("1/0", db.Scalar(state, recent));
            Assert.Equal("1/0", db.Scalar(state, othersOld));
            Assert.Equal(4, Count("SELECT COUNT(*) FROM tblPdfQue"));
        }

        /// <summary>
        /// Runs once with the files in the Document folder and once with the documents in
        /// tbDokumenter.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GroupIsMergedIntoOnePdfAndMailed(bool inDatabase)
        {
            Guid group = Guid.NewGuid();
            if (inDatabase)
                db.Exec("INSERT INTO tbDokumenter (Id, DocData) VALUES (41, ?), (42, ?)", Encoding.UTF8.GetBytes("Side en"), Encoding.UTF8.GetBytes("Side to"));
            else
            {
                WriteDocument("en.txt", "Side en");
                WriteDocument("to.txt", "Side to");
            }
            // Both rows share the group id and the mail address, so they form one merge job.
            db.AddRow(LabsakFixture.UserId, "en.txt", 41, group, inDatabase, email: "styret@example.com");
            db.AddRow(LabsakFixture.UserId, "to.txt", 42, group, inDatabase, email: "styret@example.com");
            NewQue().ProcessGroupedDocsForMerging();
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblPdfQue"));

            // Exactly one mail must be written to the pickup folder.
            string mail = File.ReadAllText(Directory.GetFiles(db.PickupFolder, "*.eml").Single());
            Assert.Contains("To: styret@example.com", mail);
            // Jumps to the attachment's headers, skips to the blank line that ends them, and reads
            // the base64 body up to the next MIME boundary. Base64 never contains a dash, so the
            // first double dash is the boundary.
            string body = mail.Substring(mail.IndexOf("application/pdf", StringComparison.OrdinalIgnoreCase));
            body = body.Substring(body.IndexOf("\r\n\r\n") + 4);
            string pdf = Path.Combine(db.Root, "merged.pdf");
            File.WriteAllBytes(pdf, Convert.FromBase64String(Regex.Replace(body.Substring(0, body.IndexOf("--")), @"\s", "")));
            Process info = Process.Start(new ProcessStartInfo("pdfinfo", pdf) { UseShellExecute = false, RedirectStandardOutput = true });
            // pdfinfo must report two pages, one for each merged document.
            Assert.Matches(@"Pages:\s+2\b", info.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void GroupWhoseOrderFailsStaysWaiting()
        {
            Guid group = Guid.NewGuid();
            // No files are written, so the group's documents cannot be found and the order fails.
            db.AddRow(LabsakFixture.UserId, "borte1.txt", 43, group, email: "styret@example.com");
            db.AddRow(LabsakFixture.UserId, "borte2.txt", 44, group, email: "styret@example.com");
            NewQue().ProcessGroupedDocsForMerging();
            // Both rows stay waiting, and no mail is written.
            Assert.Equal(2, Count("SELECT COUNT(*) FROM tblPdfQue WHERE QueStatus = 0"));
            Assert.Empty(Directory.GetFiles(db.PickupFolder));
        }

        [Fact]
        public void ChangedFileIsConvertedWhenAWaitingRowNamesIt()
        {
            string path = WriteDocument("endret.txt", "Endret innhold");
            WriteDocument("annen.txt", "Annet innhold");
            db.AddRow(LabsakFixture.UserId, "endret.txt", 51);
            Guid other = db.AddRow(LabsakFixture.UserId, "annen.txt", 52);
            // Only the row naming the given path is converted and removed. The other row stays
            // waiting with status 0.
            NewQue().ProcessFile(path);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tbPdfDocuments WHERE DocId = 51"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblPdfQue"));
            Assert.Equal(0, Count("SELECT QueStatus FROM tblPdfQue WHERE PK_QueId = ?", other));
        }
    }
}

/*
 * Stores the connection settings as a single row through NHibernate. Inside a serializable
 * transaction, SaveSettings takes the first settings row and deletes it if its id differs from the
 * given customer id. It then creates or updates the row with the new values and commits. Any
 * exception is shown to the user in a message box rather than thrown.
 */
namespace DMTransferClient
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;

    public class SettingsWriter : ISettingsWriter
    {
        private NHibernate.ISessionFactory _sf;
        public SettingsWriter(NHibernate.ISessionFactory sf)
        {
            _sf = sf;
        }

        public void SaveSettings(Guid customerId, string documasterServerUrl, string userName, string password, bool activateDM)
        {
            try
            {
                using (var sess = _sf.OpenSession())
                using (var tx = sess.BeginTransaction(IsolationLevel.Serializable))
                {
                    LabSakData.Entities.DocumasterSettings settings = sess.Query<LabSakData.Entities.DocumasterSettings>().Select(s => s).FirstOrDefault();
                    // A stored row's id cannot be altered, so a row under another id is replaced.
                    if (settings != null && settings.Id != customerId)
                    {
                        sess.Delete(settings);
                        settings = null;
                    }
                    if (settings == null)
                        settings = new LabSakData.Entities.DocumasterSettings();
                    settings.Id = customerId;
                    settings.Activate = activateDM;
                    settings.Password = password;
                    settings.Url = documasterServerUrl;
                    settings.Username = userName;
                    // SaveOrUpdate inserts the new object or updates the one already loaded.
                    sess.SaveOrUpdate(settings);
                    tx.Commit();

                }
            }
            catch (Exception ex)
            {
                // The caller gets no sign of failure, and the uncommitted transaction is rolled
                // back when it is disposed.
                MessageBox.Show(ex.Message);
            }
        }
    }
}

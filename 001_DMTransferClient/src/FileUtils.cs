namespace DMTransferClient
{
    using System.IO;

    public class FileUtils
    {
        /// <summary>
        /// FileShare.None fails while any other handle is open. Only IOException counts as locked;
        /// access errors and others propagate to the caller.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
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
            return false;
        }
    }

    public static class Globals
    {
        /// <summary>
        /// Must be assigned before LogViewer or QueViewer open a session.
        /// </summary>
        public static NHibernate.ISessionFactory Sessionfactory { get; set; }
    }
}

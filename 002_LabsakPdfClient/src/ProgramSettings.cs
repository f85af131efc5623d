/*
 * Reads the client's settings from the registry when an instance is created: the document folder,
 * whether documents are stored in the database, the provider, the data source, the catalog, and
 * the last logged-in user id. For the path and database values, the current user's key is read
 * first, and the local machine's key is used only when that gives an empty value. The connection
 * string is built from provider, data source and catalog once those three are read. Any exception
 * is logged and ends the reading, so properties not yet reached keep their defaults.
 */
using log4net;
using System;
using System.Linq;

namespace LabsakPdfClient
{
    public class ProgramSettings
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));
        /// <summary>
        /// Stays null unless a ServerPath is found. When one is found, the value is ServerPath
        /// followed by "Document\\", so "D:\\Data\\" becomes "D:\\Data\\Document\\". ServerPath
        /// must therefore end with a separator itself.
        /// </summary>
        private string _DocumentPath;
        private string _Provider;
        private string _DataSource;
        private string _Catalog;
        private bool _DocsInDatabase;
        private int _UserId;
        private string _LabSakConnectionString;
        public string DocumentPath
        {
            get { return _DocumentPath; } 
            set { _DocumentPath = value ; }
        }

        public string Provider
        {
            get { return _Provider; } 
            set { _Provider = value ; }
        }
        public string DataSource
        {
            get { return _DataSource; } 
            set { _DataSource = value ; }
        }
        public string Catalog
        {
            get { return _Catalog; } 
            set { _Catalog = value ; }
        }
        public bool DocsInDatabase
        {
            get { return _DocsInDatabase; } 
            set { _DocsInDatabase = value ; }
        }

        public int UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }
        public string LabSakConnectionString
        {
            get { return _LabSakConnectionString; }
            set { _LabSakConnectionString = value; }
        }

        /// <summary>
        /// Settings are read once, here. Later registry changes are not seen by this instance.
        /// </summary>
        public ProgramSettings()
        {
            ReadSettings();
        }

        private void ReadSettings()
        {
            try
            {
                log.Debug("Read settings");
                string doclocation = "";
                // Check current user
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
                key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Paths");
                if (key != null)
                {
                    // The cast expects a string value. A value of another registry type throws,
                    // and the catch ends the reading.
                    doclocation = (string)key.GetValue("ServerPath", "");     
                }
                // two ways to save path to documents. Check local machine
                if (doclocation == "")
                {
                    key = Microsoft.Win32.Registry.LocalMachine;
                    key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Paths");
                    if (key != null)
                    {
                        doclocation = (string)key.GetValue("ServerPath", "");
                    }
                }
                log.Debug("Server path= " + doclocation);
                if (doclocation != "")
                    DocumentPath = doclocation + "Document\\";

                log.Debug("Document path= " + DocumentPath);

                // Get documents from local database? or from folder stored in dogsdata
                string docsindb = "";
                key = Microsoft.Win32.Registry.CurrentUser;
                key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                if (key != null)
                {
                    docsindb = (string)key.GetValue("StoreDocumentsInDatabase", "");
                }
                // Check local machine
                if (docsindb == "")
                {
                    key = Microsoft.Win32.Registry.LocalMachine;
                    key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                    if (key != null)
                    {
                        docsindb = (string)key.GetValue("StoreDocumentsInDatabase", "");
                    }
                }
                // Only the text "YES", in any letter case, turns this on. For example, "yes" gives
                // true, while "1" or a missing value gives false.
                DocsInDatabase = (docsindb.ToUpper() == "YES");

                // Get database parameters
                string Provider = "";
                key = Microsoft.Win32.Registry.CurrentUser;
                key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                if (key != null)
                {
                    Provider = (string)key.GetValue("Provider", "");
                }
                // Check local machine
                if (Provider == "")
                {
                    key = Microsoft.Win32.Registry.LocalMachine;
                    key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                    if (key != null)
                    {
                        Provider = (string)key.GetValue("Provider", "");
                    }
                }
                this.Provider = Provider;
                log.Debug("Provider= " + Provider);
                string dataSource = "";
                key = Microsoft.Win32.Registry.CurrentUser;
                key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                if (key != null)
                {
                    dataSource = (string)key.GetValue("DataSource", "");
                }
                // Check local machine
                if (dataSource == "")
                {
                    key = Microsoft.Win32.Registry.LocalMachine;
                    key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                    if (key != null)
                    {
                        dataSource = (string)key.GetValue("DataSource", "");
                    }
                }
                this.DataSource = dataSource;
                log.Debug("Datasource= " + dataSource);
                string katalog = "";
                key = Microsoft.Win32.Registry.CurrentUser;
                key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                if (key != null)
                {
                    katalog = (string)key.GetValue("Catalog", "");
                }
                // Check local machine
                if (katalog == "")
                {
                    key = Microsoft.Win32.Registry.LocalMachine;
                    key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Saksbehandler\\Settings");
                    if (key != null)
                    {
                        katalog = (string)key.GetValue("Catalog", "");
                    }
                }
                this.Catalog = katalog;
                log.Debug("Catalog= " + katalog);

                // Must come after Provider, DataSource and Catalog are set. Because it runs before
                // the user id is parsed, a bad LastLogin value does not leave the connection
                // string unset.
                MakeConnectionstring();

                // Check current user id
                key = Microsoft.Win32.Registry.CurrentUser;
                key = key.OpenSubKey("Software\\Fenlatia Data AS\\LabOra Login Manager\\Settings");
                if (key != null)
                {
                    // A missing or non-numeric LastLogin makes int.Parse throw. The catch logs it,
                    // and UserId stays 0.
                    UserId = int.Parse((string)key.GetValue("LastLogin", ""));
                }
                log.Debug("User Id = " + UserId);
            }
            catch (Exception e)
            {
                log.Error("ReadSettings: " + e.Message, e);
            }
        }

        /// <summary>
        /// Builds an SQL Server connection when the provider names SQLOLEDB.1. Otherwise it builds
        /// a Jet connection, treating DataSource as the folder that holds both the System.mdw
        /// workgroup file and labsak.mdb.
        /// </summary>
        private void MakeConnectionstring()
        {

            // The comparison ignores letter case because the provider is upper-cased first. Any
            // provider string that does not contain SQLOLEDB.1 falls through to the Jet branch.
            if (Provider.ToUpper().Contains("SQLOLEDB.1"))
            {
                LabSakConnectionString = "Provider=SQLOLEDB.1;Data Source=" + DataSource + ";Initial Catalog=" + Catalog + ";User Id=labora;Pwd=<password>";
            }
            else
                LabSakConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:System database=" + DataSource + "\\System.mdw;Data Source=" + DataSource + "\\labsak.mdb;User Id=labora;Password=<password>";
        }
        
    }
}

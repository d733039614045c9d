/*
 * Keeps the station's settings in static fields: the database login parts, printers, data folder,
 * network share and report server credentials, timeouts and spooling flags. Save reflects over the
 * public static properties and skips those marked Preskoci. It serializes the rest as name/value
 * pairs in a two-column object array, in SOAP format, to a file under the user's Documents folder,
 * rotating the previous file into a backup first. Load reverses this through fillMe and falls back
 * to the backup when the main file is missing. Connection strings are built lazily from the
 * database fields and cached until a database setter clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization.Formatters.Soap;
using System.IO;

using SolviTec;
using SolviTec.Attributes;
using SolviTec.Utils;
using System.Reflection;
using System.Net;
using BasicUtils;
using SolviTec.DataFactories;

namespace SolviTec
{
    [Serializable]
    public class Preferences
    {
        static ManualResetEvent dbcChangeMarshal;

        /// <summary>
        /// Puts the flags, caches and timeouts at their starting values: the connection timeout is
        /// 0 and the command timeout 60 until Load or loadDefaults replaces them.
        /// </summary>
        static Preferences()
        {
            _lblSBPLPrinting = false;
            _LblSpoolRegulation = true;
            _DocSpoolRegulation = false;
            _cachedSQLConstr = null;
            _cachedConstr = null;
            _stationGUID = null;
            _connectionTimeout = 0;
            _sqlCommandTimeout = 60;
            ssrs_user = null;
            ssrs_pass = null;
            ssrs_url = null;

            dbcChangeMarshal = new ManualResetEvent(true);
        }


        /// <summary>
        /// Passed to composeSQLconSTR as the last argument whenever the SQL connection string is
        /// built.
        /// </summary>
        public const string _appName = "MSW1";  //string konstanta za aplikaciju
        /// <summary>
        /// Save moves this file to the backup name before writing a new one, and Load copies the
        /// backup back under this name when only the backup exists.
        /// </summary>
        private const string _fileName = "preference.bin";
        private const string _backupFileName = "preference.bak";


        /// <summary>
        /// Worked out again on every read, and joined with the file names using a backslash in both
        /// Save and Load.
        /// </summary>
        private static string _docFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\MSW1"; }
        }



        #region Atributi

        /// <summary>
        /// True only when all four network share values are non-null. Preskoci keeps this derived,
        /// setter-less value out of the saved array and out of fillMe.
        /// </summary>
        [Preskoci]
        public static bool SaljiNaShare
        {
            get { return _netHost != null && _netPass != null && _netUser != null && _netPath != null; }
        }

        private static bool _lblSBPLPrinting = false;

        /// <summary>
        /// Starts at 60 from the static constructor, and loadDefaults leaves it unchanged.
        /// </summary>
        public static int SQLCommandTimeout
        {
            get { return _sqlCommandTimeout; }
            set { _sqlCommandTimeout = value; }
        }

        /// <summary>
        /// Read by loadOrCreateConstr when the strings are composed. Unlike the database setters,
        /// this setter leaves the cached strings in place.
        /// </summary>
        public static int ConnectionTimeout
        {
            get { return _connectionTimeout; }
            set { _connectionTimeout = value; }
        }

        public static string dataPath
        {
            get { return _dataPath; }
            set { _dataPath = value; }
        }

        public static bool lblSBPLPrinting
        {
            get { return _lblSBPLPrinting; }
            set { _lblSBPLPrinting = value; }
        }
        private static bool _LblSpoolRegulation = true;
        public static bool LblSpoolRegulation
        {
            get { return _LblSpoolRegulation; }
            set { _LblSpoolRegulation = value; }
        }
        private static bool _DocSpoolRegulation = false;
        public static bool DocSpoolRegulation
        {
            get { return _DocSpoolRegulation; }
            set { _DocSpoolRegulation = value; }
        }

        public static string labelPrinter
        {
            get { return _labelPrinter; }
            set { _labelPrinter = value; }
        }

        public static string documentPrinter
        {
            get { return _documentPrinter; }
            set { _documentPrinter = value; }
        }

        /// <summary>
        /// _cachedSQLConstr is the plain SQL connection string, and _cachedConstr is what
        /// composeConSTR builds from it. loadOrCreateConstr rebuilds both when either is null.
        /// </summary>
        private static string _cachedSQLConstr = null;
        private static string _cachedConstr = null;

        /// <summary>
        /// Rebuilds the strings on the first read or after a database setting changed, then returns
        /// the wrapped string. Preskoci keeps this derived value out of the saved file.
        /// </summary>
        [Preskoci]
        public static string connectionString
        {
            get
            {
                loadOrCreateConstr();
                return _cachedConstr;
            }
        }

        /// <summary>
        /// Goes through the same rebuild as connectionString, but returns the inner SQL string that
        /// composeConSTR was given.
        /// </summary>
        [Preskoci]
        public static string SqlConnectionString
        {
            get
            {
                loadOrCreateConstr();
                return _cachedSQLConstr; 
            }
        }

        /// <summary>
        /// Comes from MSWWreg through loadGUID and is cached after the first read. It is not saved
        /// with the preferences.
        /// </summary>
        [Preskoci]
        public static string stationGUID
        {
            get
            {
                return loadGUID();
            }
        }

        
        /// <summary>
        /// Each of the four database setters clears _cachedSQLConstr, so the next connectionString
        /// or SqlConnectionString read rebuilds both strings with the new value. Because fillMe
        /// assigns through these setters, a Load also forces a rebuild.
        /// </summary>
        public static string dBuser
        {
            get { return _dbuser; }
            set {  _dbuser = value; _cachedSQLConstr = null; }
        }

        

        public static string dBpass
        {
            get { return _dbpass; }
            set { _dbpass = value; _cachedSQLConstr = null; }
        }

      
        public static string dBaddr
        {
            get { return _dbaddr; }
            set { _dbaddr = value; _cachedSQLConstr = null; }
        }

        public static string dBname
        {
            get { return _dbname; }
            set { _dbname = value; _cachedSQLConstr = null; }
        }

        public static string NetUser
        {
            get { return _netUser; }
            set { _netUser = value; }
        }

        public static string NetPass
        {
            get { return _netPass; }
            set { _netPass = value; }
        }

        public static string NetHost
        {
            get { return _netHost; }
            set { _netHost = value; }
        }
        public static string NetPath
        {
            get { return _netPath; }
            set { _netPath = value; }
        }

        public static string SSRS_URL { get { return ssrs_url; } set { ssrs_url = value; } }
        public static string SSRSUser { get { return ssrs_user; } set { ssrs_user = value; } }
        public static string SSRSPassword { get { return ssrs_pass; } set { ssrs_pass = value; } }

        private static int _sqlCommandTimeout;

        private static string _dataPath;
        private static string _dbuser;
        private static string _dbpass;

        private static string _dbname;
        private static string _dbaddr;

        private static string _netUser;
        private static string _netPass;
        private static string _netHost;
        private static string _netPath;
        private static string _stationGUID = null;
        private static int _connectionTimeout = 0;

        private static string ssrs_user;
        private static string ssrs_pass;
        private static string ssrs_url;

        private static string _documentPrinter;
        private static string _labelPrinter;
        #endregion

        #region Metode
        /// <summary>
        /// The steps run in order: the old backup is removed, the current file is copied to the
        /// backup and deleted, and only then is the new file written. If writing fails, the
        /// previous settings stay in the backup for Load to restore. Any exception reaches the
        /// caller.
        /// </summary>
        public static void Save()
        {
            try
            {
                //Da bi se izbeglo mnoštvo .bak fajlova, stari fajl se obriše pre svakog snimanja.

                if (!Directory.Exists(_docFolder))
                {
                    System.IO.Directory.CreateDirectory(_docFolder);
                }

                string backupFile = _docFolder + @"\" + _backupFileName;
                string prefFile = _docFolder + @"\" + _fileName;

                if (File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }

                // On the first save there is no preference file yet, so no backup is made.
                if (File.Exists(prefFile))
                {
                    File.Copy(prefFile, backupFile);
                    File.Delete(prefFile);
                }

                // The serialized graph is the object[,] from cloneMe rather than a Preferences
                // instance, so each saved value has to be serializable by SoapFormatter on its
                // own.
                using (FileStream fs = new FileStream(prefFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    SoapFormatter formatter = new SoapFormatter();
                    formatter.Serialize(fs, cloneMe());
                    fs.Close();
                }
            }

            #region Hvatanje izuzetaka

            catch (Exception x)
            {
                throw x;
            }
            #endregion
        }


        /// <summary>
        /// Checks candidate settings in a fixed order and stores none of them. It returns true only
        /// when every check that applies passes, and validationErrors collects one message per
        /// failure. A missing database name or a failed connection test stops there. Next come the
        /// printer names, then the data folder. Only when both of those pass are the network share
        /// and report server groups tested, and both groups are tested, so their messages can add
        /// up.
        /// </summary>
        public static bool Validate(string indBaddr, string indBname, string indBuser, string indBpass, string indocumentPrinter, string inlabelPrinter,
        string indataPath, string inSURL, string inSuser, string inSpass, string inNethost, string inNetpath, string inNetuser, string inNetpass, out string validationErrors)
        {
            string errs = "";
            bool ret = false;

            if (indBname != null)
            {
                using (DataBaseMaint dbMaint = new DataBaseMaint())
                {
                    ret = dbMaint.CheckDatabaseConnection(indBaddr, indBuser, indBpass, indBname);
                }

                if (!ret)
                {
                    errs += "Povezivanje na bazu podataka nije moguće, verovatno zbog neispravnosti parametara.\n\r";
                }
                else
                {
                    // Both names must be non-null and each must pass verifyPrinterName. The &=
                    // folds all three results together, so one message covers any of them.
                    ret = indocumentPrinter != null && inlabelPrinter != null;
                    ret &= BasicUtils.PrinterUtils.verifyPrinterName(indocumentPrinter);
                    ret &= BasicUtils.PrinterUtils.verifyPrinterName(inlabelPrinter);

                    if (!ret)
                    {
                        errs += "Nazivi štampača nisu validni ili nisu postavljeni.\n\r";
                    }
                    else if (indataPath == null || !FileSystemUtils.checkDirectory(indataPath))
                    {
                        errs += "Putanja za skladištenje podataka nije validna ili nije postavljena.\n\r";
                        ret = false;
                    }
                    else
                    {
                        // The network share group is all-or-none. With all four values null it is
                        // skipped, and with only some set it fails. Only a full set is tested with
                        // verifyLogin, whose own message is appended when it returns false.
                        // Example: with only host and path given, the "not complete" message is
                        // added and ret becomes false.
                        if (inNethost != null || inNetpass != null || inNetpath != null || inNetuser != null)
                        {
                            if (inNethost != null && inNetpass != null && inNetpath != null && inNetuser != null)
                            {
                                string lerr = null;
                                try
                                {
                                    ret = BasicUtils.NetShareTools.verifyLogin(inNetuser, inNetpass, inNethost, inNetpath, ref lerr);
                                    if (!ret)
                                        errs += lerr;
                                }
                                catch (Exception x)
                                {
                                    errs += "Nije uspela provera pristupnih podataka.\n\r" + x.Message;
                                    ret = false;
                                }
                            }
                            else
                            {
                                errs += "Pristupni podaci za mrežno čuvanje kopija podataka nisu potpuni.\n\r";
                                ret = false;
                            }
                        }

                        // The report server group follows the same all-or-none rule. With a full
                        // set, a URL ending in "/" is refused. Otherwise a GET is sent with
                        // pre-authenticated credentials, and any exception from the request, such
                        // as an HTTP error status, counts as a failure.
                        try
                        {
                            if (inSURL != null || inSuser != null || inSpass != null)
                            {
                                if (inSURL != null && inSuser != null && inSpass != null)
                                {
                                    if (inSURL.EndsWith("/"))
                                    {
                                        ret = false;
                                        errs += "SSRS URL ne sme da se završava sa \"/\".";
                                    }
                                    else
                                    {
                                        var req = WebRequest.CreateHttp(inSURL);
                                        req.Credentials = new NetworkCredential(inSuser, inSpass);
                                        req.PreAuthenticate = true;

                                        req.Method = "GET";

                                        // Only success matters here, so the response is closed
                                        // without reading it.
                                        req.GetResponse().Close();
                                    }
                                }
                                else
                                {
                                    ret = false;
                                    errs += "Nisu uneti potpuni podaci za pristup SSRS.";
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            ret = false;
                            errs += "Nije uspela provera SSRS pristupa.\n\r" + x.Message;
                        }
                    }
                }
            }
            else
            {
                errs += "Nije naveden naziv baze podataka.\n\r";
                ret = false;
            }

            validationErrors = errs;

            return ret;
        }

        /// <summary>
        /// Reads the station ID first so that it is cached. It then restores the main file from the
        /// backup when only the backup exists, deserializes the array and applies it with fillMe.
        /// Returns true when a file was read and gave data, and false when neither file exists.
        /// Exceptions are rethrown.
        /// </summary>
        public static bool Load()
        {
            bool ret = false;
            try
            {
                object data;

                string backupFile = _docFolder + @"\" + _backupFileName;
                string prefFile = _docFolder + @"\" + _fileName;

                string stationID = loadGUID();

                // Covers a Save that stopped after moving the main file into the backup.
                if (!File.Exists(prefFile) && File.Exists(backupFile))
                {
                    if (!Directory.Exists(_docFolder))
                    {
                        System.IO.Directory.CreateDirectory(_docFolder);
                    }

                    File.Copy(backupFile, prefFile);
                }

                if (File.Exists(prefFile))
                {
                    using (FileStream fs = new FileStream(prefFile, FileMode.Open, FileAccess.Read))
                    {
                        SoapFormatter formatter = new SoapFormatter();
                        data = formatter.Deserialize(fs);
                        fs.Close();
                    }

                    if (data != null)
                    {
                        // The cast expects the two-column array that Save writes. Any other
                        // content throws InvalidCastException, which is rethrown.
                        fillMe((object[,])data);

                        ret = true;
                    }

                }
            }

            #region Hvatanje izuzetaka

            catch (Exception x)
            {
                throw x;
            }
            #endregion

            return ret;
        }

        /// <summary>
        /// Sets fixed starting values for the connection timeout, printers, data folder and
        /// database login, and rebuilds the connection strings at once. The network, report server,
        /// spooling and command timeout settings are left as they are.
        /// </summary>
        public static void loadDefaults()
        {
            _connectionTimeout = 60;
            _documentPrinter = "Adobe PDF";
            _labelPrinter = "Adobe PDF";
            _cachedConstr = @"metadata=res://*/MSWEntities.csdl|res://*/MSWEntities.ssdl|res://*/MSWEntities.msl;provider=System.Data.SqlClient;provider connection string=""data source=dbserver.example\;initial catalog=MSW;persist security info=True;user id=MSWapp;password=<db-password>;MultipleActiveResultSets=True;App=EntityFramework""";
            _dataPath = @"c:\temp\SolviTec\";
            _dbaddr = "dbserver.example";
            _dbname = "MSW";
            _dbuser = "MSWapp";
            _dbpass = "<db-password>";

            // The fields above are written directly, bypassing the setters that clear the SQL
            // string. Nulling _cachedConstr is what makes loadOrCreateConstr compose fresh strings
            // from the default database values. Nulling the station ID makes the next stationGUID
            // read ask MSWWreg again.
            _stationGUID = null;
            _cachedConstr = null;

            loadOrCreateConstr();
        }

        /// <summary>
        /// Caches the station ID lazily. It is fetched again only after generateAndSaveNewGUID or
        /// loadDefaults nulls the cache.
        /// </summary>
        protected static string loadGUID()
        {
            if (_stationGUID == null)
                _stationGUID = getGUID();
            return _stationGUID;
        }

        /// <summary>
        /// Rebuilds both strings when either is missing, always the SQL string first because
        /// composeConSTR wraps it. It returns the wrapped string, which SqlConnectionString does
        /// not use.
        /// </summary>
        protected static string loadOrCreateConstr()
        {
            if (_cachedConstr == null || _cachedSQLConstr == null)
            {
                _cachedSQLConstr = ConnectionStrings.composeSQLconSTR(_dbaddr, _dbname, _dbuser, _dbpass,
                    _connectionTimeout, _appName);
                _cachedConstr = ConnectionStrings.composeConSTR(_cachedSQLConstr);
            }
            return _cachedConstr;
        }

        protected static string getGUID()
        {
            return MSWWreg.getStationID();
        }

        /// <summary>
        /// Asks MSWWreg for a new station ID, then returns it as read back from MSWWreg rather than
        /// from the cache.
        /// </summary>
        public static string generateAndSaveNewGUID()
        {
            MSWWreg.setNewStationID();
            // The cached ID is dropped, so stationGUID reads the new one.
            _stationGUID = null;

            return MSWWreg.getStationID();
        }

        /// <summary>
        /// Fills one row per public static property, with the name in column 0 and the current
        /// value in column 1, skipping Preskoci properties without leaving gaps. The array is sized
        /// for all properties, so rows past the last kept one stay null. Example: with 23
        /// properties of which 4 are marked, rows 0 to 18 hold values and rows 19 to 22 stay empty.
        /// </summary>
        private static object[,] cloneMe()
        {
            PropertyInfo[] props = typeof(Preferences).GetProperties(BindingFlags.Static | BindingFlags.Public);

            object[,] ret = new object[props.Count(), 2];

            int i = 0;
            foreach (PropertyInfo prop in props)
            {
                if (prop.GetCustomAttribute<Preskoci>() == null)
                {
                    ret[i, 0] = prop.Name;
                    ret[i++, 1] = prop.GetValue(null);
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps the saved names to their values, then sets each public static, non-Preskoci
        /// property whose name was saved. Properties missing from the file keep their current
        /// values, and saved names with no matching property are ignored. A repeated name in the
        /// file would make Dictionary.Add throw.
        /// </summary>
        private static void fillMe(object[,] loaded)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            PropertyInfo[] props = typeof(Preferences).GetProperties(BindingFlags.Static | BindingFlags.Public);
            object obj;
            int i, count;

            //Prvo, popuni se temporya dictionary
            count = (loaded.Length / loaded.Rank);

            // count is the number of rows: Length counts every cell and Rank is 2, so a 23-row
            // array gives 46 / 2 = 23.
            for (i = 0; i < count; i++)
            {
                obj = loaded[i, 0];
                // Rows with a null name are the unused tail that cloneMe leaves.
                if (obj != null)
                {
                    obj = loaded[i, 1];
                    properties.Add(loaded[i, 0].ToString(), obj);
                }
            }

            foreach (PropertyInfo prop in props)
            {
                if (properties.ContainsKey(prop.Name) && prop.GetCustomAttribute<Preskoci>() == null)
                {
                    obj = properties[prop.Name];
                    // Both branches assign the saved value, so a setting saved as null is restored
                    // as null rather than kept.
                    if (obj != null)
                    {
                        prop.SetValue(null, obj);
                    }
                    else
                    {
                        prop.SetValue(null, null);
                    }
                }
            }
        }


        #endregion

    }
}

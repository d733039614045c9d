/*
 * Checks the static Preferences settings. The tests cover how they compose the SQL and Entity
 * Framework connection strings, how Save and Load round-trip them through a file and a backup in
 * the documents folder, and how Validate judges a set of fourteen values. Every test changes
 * global static state, so TestDb.UsePreferences restores it in the constructor and, where a test
 * alters fields, again in finally. The Validate tests use a local HttpListener as the report
 * server and take database, printer and share values from MSW_ environment variables.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SolviTec;
using Xunit;

namespace MSW.Tests
{
    public class PostavkeTests
    {
        public PostavkeTests() { TestDb.UsePreferences(); }

        [Fact]
        public void LoadDefaultsComposesConnectionStringsFromTheSettings()
        {
            try
            {
                // The address, catalog, timeout and application name of SqlConnectionString follow
                // the loaded fields.
                Preferences.loadDefaults();
                var sql = new SqlConnectionStringBuilder(Preferences.SqlConnectionString);
                Assert.Equal(Preferences.dBaddr, sql.DataSource);
                Assert.Equal(Preferences.dBname, sql.InitialCatalog);
                Assert.Equal(Preferences.ConnectionTimeout, sql.ConnectTimeout);
                Assert.Equal(Preferences._appName, sql.ApplicationName);

                // The next read of SqlConnectionString reflects fields changed after loadDefaults.
                Preferences.dBaddr = "127.0.0.1,1533";
                Preferences.dBname = "MSW2";
                Preferences.dBuser = "drugi";
                Preferences.dBpass = "tajna";
                sql = new SqlConnectionStringBuilder(Preferences.SqlConnectionString);
                Assert.Equal("127.0.0.1,1533", sql.DataSource);
                Assert.Equal("MSW2", sql.InitialCatalog);
                Assert.Equal("drugi", sql.UserID);
                Assert.Equal("tajna", sql.Password);
                // The Entity Framework string wraps the SQL string with the SqlClient provider and
                // three metadata resources.
                var ef = new EntityConnectionStringBuilder(Preferences.connectionString);
                Assert.Equal("System.Data.SqlClient", ef.Provider);
                Assert.Equal("res://*/MSWEntities.csdl|res://*/MSWEntities.ssdl|res://*/MSWEntities.msl", ef.Metadata);
                Assert.Equal(Preferences.SqlConnectionString, ef.ProviderConnectionString);
            }
            finally { TestDb.UsePreferences(); }
        }

        [Fact]
        public void SaveThenLoadRestoresTheSettingsOrTheBackup()
        {
            // Records whether MSW1 existed, so finally deletes only a folder this test created.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MSW1");
            string file = Path.Combine(folder, "preference.bin"), backup = Path.Combine(folder, "preference.bak");
            bool folderExisted = Directory.Exists(folder);
            try
            {
                Preferences.dataPath = "/tmp/prvi";
                Preferences.NetHost = null;
                // The first save holds /tmp/prvi and no NetHost. The second save keeps it as
                // preference.bak in MSW1, not in the working directory.
                Preferences.Save();
                Preferences.dataPath = "/tmp/drugi";
                Preferences.labelPrinter = "Nalepnice";
                Preferences.NetHost = "server";
                Preferences.SSRS_URL = "http://server/ReportServer";
                Preferences.SQLCommandTimeout = 99;
                Preferences.lblSBPLPrinting = true;
                Preferences.Save();
                Assert.True(File.Exists(backup));
                Assert.False(File.Exists("preference.bak"));

                // Fields are reset so every value asserted after Load can only have come from the
                // file.
                Preferences.loadDefaults();
                Preferences.NetHost = null;
                Preferences.SSRS_URL = null;
                Preferences.SQLCommandTimeout = 1;
                Preferences.lblSBPLPrinting = false;
                Assert.True(Preferences.Load());
                Assert.Equal("/tmp/drugi", Preferences.dataPath);
                Assert.Equal("Nalepnice", Preferences.labelPrinter);
                Assert.Equal("server", Preferences.NetHost);
                Assert.Equal("http://server/ReportServer", Preferences.SSRS_URL);
                Assert.Equal(99, Preferences.SQLCommandTimeout);
                Assert.True(Preferences.lblSBPLPrinting);
                // After Load the database address equals MSW_DB_ADDR, the address the test
                // environment supplies.
                Assert.Equal(Environment.GetEnvironmentVariable("MSW_DB_ADDR"), new SqlConnectionStringBuilder(Preferences.SqlConnectionString).DataSource);

                // Without the main file, Load falls back to the backup with the first save's
                // values. With both files gone it returns false.
                File.Delete(file);
                Preferences.loadDefaults();
                Assert.True(Preferences.Load());
                Assert.Equal("/tmp/prvi", Preferences.dataPath);
                Assert.Null(Preferences.NetHost);

                File.Delete(file);
                File.Delete(backup);
                Assert.False(Preferences.Load());
            }
            finally
            {
                File.Delete(file);
                File.Delete(backup);
                if (!folderExisted) Directory.Delete(folder);
                TestDb.UsePreferences();
            }
        }

        // The report server: answers 200 to a GET that logs in with Basic as izvestaji/lozinka.
        static HttpListener ReportServer(out string url)
        {
            // Port 0 lets the system pick a free loopback port. The TcpListener is stopped at once
            // so HttpListener can bind the same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            var l = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            AsyncCallback answer = null;
            // The callback rearms BeginGetContext before answering so later requests are served.
            // Other credentials get 401, and any exception just ends that callback.
            answer = ar =>
            {
                try
                {
                    HttpListenerContext c = l.EndGetContext(ar);
                    l.BeginGetContext(answer, null);
                    var id = (HttpListenerBasicIdentity)c.User.Identity;
                    c.Response.StatusCode = id.Name == "izvestaji" && id.Password == "lozinka" ? 200 : 401;
                    c.Response.Close();
                }
                catch (Exception) { }
            };
            l.BeginGetContext(answer, null);
            url = "http://127.0.0.1:" + port + "/ReportServer";
            return l;
        }

        /// <summary>
        /// Spreads the array over Validate's positional parameters in GoodSet's order, indexes 0 to
        /// 13.
        /// </summary>
        static bool Validate(string[] a, out string errs)
        {
            return Preferences.Validate(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], out errs);
        }

        /// <summary>
        /// Database values come from Preferences and printers from the environment, with the temp
        /// folder as data path and the local report URL and login. The last four nulls are the
        /// backup share host, path, user and password.
        /// </summary>
        static string[] GoodSet(string url)
        {
            return new[] { Preferences.dBaddr, Preferences.dBname, Preferences.dBuser, Preferences.dBpass,
                Environment.GetEnvironmentVariable("MSW_DOC_PRINTER"), Environment.GetEnvironmentVariable("MSW_LABEL_PRINTER"),
                Path.GetTempPath(), url, "izvestaji", "lozinka", null, null, null, null };
        }

        [Fact]
        public void ValidateAcceptsAGoodSet()
        {
            string url, errs;
            using (ReportServer(out url))
            {
                Assert.True(Validate(GoodSet(url), out errs), errs);
                Assert.Equal("", errs);
            }
        }

        [Fact]
        public void ValidateLogsInToTheBackupShareAndReportsItsRefusal()
        {
            string url, errs;
            using (ReportServer(out url))
            {
                string[] a = GoodSet(url);
                a[10] = Environment.GetEnvironmentVariable("MSW_SHARE_HOST");
                a[11] = Environment.GetEnvironmentVariable("MSW_SHARE_PATH");
                a[12] = Environment.GetEnvironmentVariable("MSW_SHARE_USER");
                a[13] = Environment.GetEnvironmentVariable("MSW_SHARE_PASS");
                Assert.True(Validate(a, out errs), errs);
                Assert.Equal("", errs);

                // A wrong share password fails. The message starts with fixed text and carries the
                // logon failure code.
                a[13] = "pogresna";
                Assert.False(Validate(a, out errs));
                Assert.StartsWith("Prijava na mrežni direktorijum nije uspela.", errs);
                Assert.Contains("NT_STATUS_LOGON_FAILURE", errs);
            }
        }

        /// <summary>
        /// Each case breaks one value, and errs must equal that case's message exactly, so no other
        /// check may add text. Index 10 sets only the host, which leaves the share data incomplete.
        /// </summary>
        [Theory]
        [InlineData(1, null, "Nije naveden naziv baze podataka.\n\r")]
        [InlineData(3, "pogresna", "Povezivanje na bazu podataka nije moguće, verovatno zbog neispravnosti parametara.\n\r")]
        [InlineData(5, "Nepoznat", "Nazivi štampača nisu validni ili nisu postavljeni.\n\r")]
        [InlineData(6, "/nema/takvog/foldera", "Putanja za skladištenje podataka nije validna ili nije postavljena.\n\r")]
        [InlineData(10, "server", "Pristupni podaci za mrežno čuvanje kopija podataka nisu potpuni.\n\r")]
        [InlineData(7, "/", "SSRS URL ne sme da se završava sa \"/\".")]
        public void ValidateRejectsABadSettingWithItsOwnMessage(int index, string value, string message)
        {
            string url, errs;
            using (ReportServer(out url))
            {
                string[] a = GoodSet(url);
                // Index 7 appends to the working URL, so that case tests only the trailing slash.
                a[index] = index == 7 ? url + value : value;
                Assert.False(Validate(a, out errs));
                Assert.Equal(message, errs);
            }
        }
    }
}

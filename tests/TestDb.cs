using System;
using System.Data.SqlClient;
using SolviTec;
using SolviTec.AAA;
using SolviTec.DataFactories;

namespace MSW.Tests
{
    /// <summary>
    /// Points Preferences at the database that scripts/with-msw-db.sh started, and puts test data
    /// in: entities through the library's own context, other rows through SqlClient.
    /// </summary>
    static class TestDb
    {
        public static void UsePreferences()
        {
            Preferences.loadDefaults();
            Preferences.ConnectionTimeout = 30;
            Preferences.dBaddr = Environment.GetEnvironmentVariable("MSW_DB_ADDR");
            Preferences.dBname = Environment.GetEnvironmentVariable("MSW_DB_NAME");
            Preferences.dBuser = Environment.GetEnvironmentVariable("MSW_DB_USER");
            Preferences.dBpass = Environment.GetEnvironmentVariable("MSW_DB_PASS");
        }

        /// <summary>Saves new entities and returns the first, with its generated key.</summary>
        public static T Add<T>(T entity, params object[] more) where T : class
        {
            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                db.Set<T>().Add(entity);
                foreach (object o in more) db.Set(o.GetType()).Add(o);
                db.SaveChanges();
            }
            return entity;
        }

        /// <summary>Runs SQL with the arguments as @p0, @p1, ... and returns the first value.</summary>
        public static object Scalar(string sql, params object[] args)
        {
            using (var con = new SqlConnection(Preferences.SqlConnectionString))
            using (var cmd = new SqlCommand(sql, con))
            {
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                con.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// A worker with the given privilege, who can log in with the password "lozinka".
        /// Returns the login.
        /// </summary>
        public static string AddWorker(byte privID)
        {
            string login = Unique("r");
            Scalar("INSERT INTO [dbo].[Korisnici] ([login], [phash], [ime], [privID]) VALUES (@p0, @p1, @p2, @p3)",
                login, CryptoUtils.Hash("lozinka"), "Radnik " + login, privID);
            return login;
        }

        /// <summary>
        /// Signs a new station of the given type in, logs a new worker in on it and opens the
        /// module, as a station app does.
        /// </summary>
        public static void SignIn(byte sttpID, DnevnikTipoviModula.TIPOVIMODULA modul)
        {
            UsePreferences();
            Preferences.generateAndSaveNewGUID();
            UsePreferences();
            if (!Authorization.TryRegisterStation(Unique("Stanica "), sttpID) || !Authorization.TryAuthorizeStation(sttpID)
                || !Authorization.TryLogin(AddWorker(1), "lozinka", 1) || !Authorization.TryAuthModule(modul))
                throw new InvalidOperationException("Sign-in failed.");
        }

        /// <summary>A name no other test uses, for unique keys.</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}

/*
 * Creates unopened SqlConnection objects. They come either from the stored connection string in
 * Preferences or from a server, credentials and an optional database and timeout, composed through
 * ConnectionStrings under the application name MSW1. Callers open and dispose the returned
 * connection. The factory holds no state and its Dispose does nothing, so a using block around it
 * only scopes the call.
 */
using System;
using System.Data.SqlClient;

namespace SolviTec.DataFactories
{
    public class MSWSQLConnectionFactory : IDisposable
    {
        public MSWSQLConnectionFactory() { }

        /// <summary>
        /// Returns null instead of throwing when Preferences holds no connection string.
        /// </summary>
        public SqlConnection createConnection()
        {
            string conStr = null;
            SqlConnection con = null;

            try
            {
                conStr = Preferences.SqlConnectionString;
                if (conStr != null)
                {
                    con = new SqlConnection(conStr);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return con;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// No database name is passed, so the catalog is left empty; the timeout comes from
        /// Preferences.
        /// </summary>
        internal SqlConnection createConnection(string dbaddr, string user, string pass)
        {
            string conStr = null;
            SqlConnection con = null;

            try
            {
                conStr = ConnectionStrings.composeSQLconSTR(dbaddr, null, user, pass, Preferences.ConnectionTimeout, "MSW1");
                if (conStr != null)
                {
                    con = new SqlConnection(conStr);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return con;
        }

        internal SqlConnection createConnection(string dbaddr, string user, string pass, string dbname)
        {
            string conStr = null;
            SqlConnection con = null;

            try
            {
                conStr = ConnectionStrings.composeSQLconSTR(dbaddr, dbname, user, pass, Preferences.ConnectionTimeout, "MSW1");
                if (conStr != null)
                {
                    con = new SqlConnection(conStr);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return con;
        }

        /// <summary>
        /// Unlike the other overloads, this one takes the timeout from the caller instead of
        /// Preferences.ConnectionTimeout.
        /// </summary>
        internal SqlConnection createConnection(string dbaddr, string user, string pass, string dbname, int timeout)
        {
            string conStr = null;
            SqlConnection con = null;

            try
            {
                conStr = ConnectionStrings.composeSQLconSTR(dbaddr, dbname, user, pass, timeout, "MSW1");
                if (conStr != null)
                {
                    con = new SqlConnection(conStr);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return con;
        }
    }
}

/*
 * Builds the two connection strings the data layer needs. The first is a plain SQL Server string
 * built from the server, database, credentials, timeout and application name. It sets pooling and
 * encryption off, asynchronous processing on, and PersistSecurityInfo on. The second is an Entity
 * Framework string that wraps any SQL string with the SqlClient provider and the model's embedded
 * metadata resources.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace SolviTec.DataFactories
{
    public class ConnectionStrings
    {
        private const string _EntityProvider = "System.Data.SqlClient";
        private const string _EntityMetadata = "res://*/MSWEntities.csdl|res://*/MSWEntities.ssdl|res://*/MSWEntities.msl";

        public static string composeSQLconSTR(string dbaddr, string dbname, string dbuser, string dbpass, int connectionTimeout, string appName)
        {
            String sqlConStr = null;
            SqlConnectionStringBuilder SQLsb = new SqlConnectionStringBuilder();

            try
            {
                SQLsb.DataSource = dbaddr;
                SQLsb.ApplicationName = appName;
                SQLsb.UserID = dbuser;
                SQLsb.Password = dbpass;
                SQLsb.Encrypt = false;
                SQLsb.AsynchronousProcessing = true;
                SQLsb.ConnectTimeout = connectionTimeout;
                // The builder's setter rejects null, so a missing database name is passed as an
                // empty string.
                SQLsb.InitialCatalog = dbname ?? String.Empty;
                SQLsb.Pooling = false;
                SQLsb.PersistSecurityInfo = true;

                sqlConStr = SQLsb.ToString();
            }
            catch (Exception e)
            {
                sqlConStr = null;
                throw e;
            }
            finally
            {
                SQLsb.Clear();
                SQLsb = null;
            }

            return sqlConStr;
        }

        /// <summary>
        /// Returns null instead of throwing when given null.
        /// </summary>
        public static string composeConSTR(string SQLConstr)
        {
            String entityConStr = null;
            EntityConnectionStringBuilder csb = new EntityConnectionStringBuilder();

            try
            {
                if (SQLConstr != null)
                {
                    csb.Provider = _EntityProvider;
                    csb.ProviderConnectionString = SQLConstr;
                    csb.Metadata = _EntityMetadata;

                    entityConStr = csb.ToString();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                csb.Clear();
                csb = null;
            }
            return entityConStr;
        }
    }
}

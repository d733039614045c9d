/*
 * Checks SQL Server credentials by opening and closing a connection, and lists a server's
 * databases, in both cases through MSWSQLConnectionFactory with 10 as the last argument. The
 * parameterless check takes its settings from Preferences. Every check overload ends in the one
 * that reports failure through an out exception instead of throwing, while GetDatabaseList passes
 * errors to its caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SolviTec.Utils
{
	public class DataBaseMaint : IDisposable
	{
		public DataBaseMaint()
		{
			
		}

		public bool CheckDatabaseConnection() 
		{
			Exception ex;
			return CheckDatabaseConnection(Preferences.dBaddr, Preferences.dBuser, Preferences.dBpass, Preferences.dBname, out ex);
		}

		public bool CheckDatabaseConnection(string dbaddr, string user, string pass, string dbname)
		{
			Exception ex;
			return CheckDatabaseConnection(dbaddr, user, pass, dbname, out ex);
		}
		public bool CheckDatabaseConnection(string dbaddr, string user, string pass, string dbname, out Exception exs)
		{
			bool ret = false;
			exs = null;
			// If the address, user or password is null, the method returns false with exs still
			// null and never tries to connect; a null database name is passed on as an empty
			// string.
			if (dbaddr != null && user != null && pass != null)
			{
				try
				{
					using (DataFactories.MSWSQLConnectionFactory dbf = new DataFactories.MSWSQLConnectionFactory())
					{
						using (SqlConnection conn = dbf.createConnection(dbaddr, user, pass, dbname ?? string.Empty, 10))
						{
							conn.Open();
							conn.Close();
							ret = true;
						}
					}
				}
				catch (Exception ex)
				{
					exs = ex;
				}
			}
			return ret;
		}
		public string[] GetDatabaseList(string dbaddr, string user, string pass)
		{
			string[] ret = null;
			try
			{
				using (DataFactories.MSWSQLConnectionFactory dbf = new DataFactories.MSWSQLConnectionFactory())
				{
					using (SqlConnection conn = dbf.createConnection(dbaddr, user, pass, string.Empty, 10))
					{
						conn.Open();
						// The "Databases" schema collection has one row per database, and its
						// first column is read as the name.
						DataTable databases = conn.GetSchema("Databases");
						int i = 0;
						// With no rows, ret stays null rather than becoming an empty array, so
						// callers must check for null.
						if (databases != null && databases.Rows.Count > 0)
						{
							ret = new string[databases.Rows.Count];
							foreach (DataRow row in databases.Rows)
							{
								ret[i++] = row[0].ToString();
							}
						}
						conn.Close();
					}
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return ret;
		}

		public void Dispose()
		{
			
		}
	}
}

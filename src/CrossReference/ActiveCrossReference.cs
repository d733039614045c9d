/*
 * Base for barcode-to-article lookups. Each instance keeps an in-memory cache keyed by barcode
 * text, which subclasses fill from their own queries, and falls back to stored-procedure lookups
 * on a miss. One AutoResetEvent, created signalled, works as a lock: each cache method waits on it
 * and sets it again in finally, so loading, clearing and lookups through these methods run one at
 * a time. Lookups that find nothing return null or an unresolved reference instead of throwing,
 * and database errors are wrapped in a general Exception. After Dispose the cache is null and the
 * event is disposed.
 */
using SolviTec.DataFactories;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace SolviTec.CrossReference
{
    public abstract class ActiveCrossReference : IDisposable
    {
        /// <summary>
        /// The event is not reentrant. A method holding it must not call another method that waits
        /// on it, or that call blocks forever.
        /// </summary>
        protected AutoResetEvent aer;

        protected ConcurrentDictionary<string, BarcodeCrossRef> barkodovi;

        /// <summary>
        /// Exposes the live dictionary itself, so access through this property bypasses the event.
        /// It is null after Dispose.
        /// </summary>
        public ConcurrentDictionary<string, BarcodeCrossRef> BarkodCache
        {
            get { return barkodovi; }
        }

        protected ActiveCrossReference()
        {
            aer = new AutoResetEvent(true);
            barkodovi = new ConcurrentDictionary<string, BarcodeCrossRef>();
        }

        public void clearBarcodeCache()
        {
            try
            {
                aer.WaitOne();

                if (barkodovi != null)
                {
                    barkodovi.Clear();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Lista barkodova nije ispražnjena.", e);
            }
            finally
            {
                aer.Set();
            }
        }

        public abstract void loadBarcodeCache(int[] prIDs);

        /// <summary>
        /// Cache-only lookup that never touches the database. A null, empty or whitespace barcode,
        /// an empty cache or a miss all return null. The key is matched untrimmed and
        /// case-sensitively.
        /// </summary>
        public int? getArtikalID(string barkod)
        {
            int? artid = null;

            BarcodeCrossRef bcr = null;

            if (barkod != null && barkod.Trim() != String.Empty)
            {
                aer.WaitOne();

                try
                {
                    if (barkodovi != null && barkodovi.Count > 0)
                    {
                        if (barkodovi.TryGetValue(barkod, out bcr))
                        {
                            artid = bcr.artID;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Barkod nije očitan iz lokalnog skladišta podataka.", e);
                }
                finally
                {
                    aer.Set();
                }
            }
            return artid;
        }

        /// <summary>
        /// Does not return null on these paths. A blank barcode yields an unresolved reference
        /// holding the input, and a cache hit returns the cached object. A miss or an empty cache
        /// goes to the database, and that result is not added to the cache. Example: "ABC" absent
        /// from a loaded cache queries MSW_P_FindBarcode on every call.
        /// </summary>
        public BarcodeCrossRef getBarcodeRef(string barkod)
        {
            BarcodeCrossRef barref = null;

            if (barkod != null && barkod.Trim() != String.Empty)
            {
                aer.WaitOne();

                try
                {
                    if (barkodovi != null && barkodovi.Count > 0)
                    {
                        if (!barkodovi.TryGetValue(barkod, out barref))
                        {
                            barref = getBarcodeFromDB(barkod);
                        }
                    }
                    else
                    {
                        barref = getBarcodeFromDB(barkod);
                    }
                }
                catch (Exception e)
                {
                    barref = null;
                    throw new Exception("Barkod nije očitan iz lokalnog skladišta podataka.", e);
                }
                finally
                {
                    aer.Set();
                }
            }
            else
            {
                barref = new BarcodeCrossRef(barkod);
            }
            return barref;
        }

        /// <summary>
        /// Runs MSW_P_FindBarcode with the barcode as input and the barcode ID, article ID and unit
        /// ID as outputs. A DBNull article ID means not found and gives a reference whose gotBarkod
        /// is false. The method takes no lock, so callers handle synchronisation.
        /// </summary>
        protected BarcodeCrossRef getBarcodeFromDB(string barkod)
        {
            BarcodeCrossRef barref;

            using (MSWSQLConnectionFactory sqlcf = new MSWSQLConnectionFactory())
            {
                using(SqlConnection cnx = sqlcf.createConnection())
                {
                    cnx.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "MSW_P_FindBarcode";
                        cmd.Connection = cnx;
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter paramBarkod = new SqlParameter("barkod", barkod);
                        SqlParameter paramBarkodID = new SqlParameter("barkodID", SqlDbType.Int);
                        SqlParameter paramArtID = new SqlParameter("artID", SqlDbType.Int);
                        SqlParameter paramJmID = new SqlParameter("jmID", SqlDbType.SmallInt);

                        paramBarkodID.Direction = ParameterDirection.Output;
                        paramArtID.Direction = ParameterDirection.Output;
                        paramJmID.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(paramBarkod);
                        cmd.Parameters.Add(paramBarkodID);
                        cmd.Parameters.Add(paramArtID);
                        cmd.Parameters.Add(paramJmID);

                        cmd.ExecuteNonQuery();

                        if (paramArtID.Value != System.DBNull.Value)
                        {
                            // Once artID is present, the other two outputs are unboxed directly,
                            // so a DBNull in either of them throws here.
                            barref = new BarcodeCrossRef() { artID = (int)paramArtID.Value, barkodID = (int)paramBarkodID.Value, jmID = (short)paramJmID.Value };
                            barref.barkod = barkod;
                            barref.gotBarkod = true;
                        }
                        else
                        {
                            barref = new BarcodeCrossRef(barkod);
                        }
                    }
                    cnx.Close();
                }
            }
            return barref;
        }

        /// <summary>
        /// Returns every barcode row for one article, without reading or updating the cache.
        /// Returns null, not an empty list, when there are no rows. The objects come from the
        /// default constructor, so gotBarkod stays false. The event is held for the whole query, so
        /// cache methods wait until it ends.
        /// </summary>
        public List<BarcodeCrossRef> findBarcodeForArtID(int artID)
        {
            List<BarcodeCrossRef> barref = null;
            try
            {
                aer.WaitOne();

                using (MSWSQLConnectionFactory sqlcf = new MSWSQLConnectionFactory())
                {
                    using (SqlConnection cnx = sqlcf.createConnection())
                    {
                        cnx.Open();

                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.CommandText = "MSW_P_FindBarcodesByArtID";
                            cmd.Connection = cnx;
                            cmd.CommandType = CommandType.StoredProcedure;

                            SqlParameter paramArtID = new SqlParameter("artID", artID);

                            cmd.Parameters.Add(paramArtID);

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader != null && reader.HasRows)
                                {
                                    barref = new List<BarcodeCrossRef>();
                                    int bar_ord = reader.GetOrdinal("barkod");
                                    int barid_ord = reader.GetOrdinal("barkodID");
                                    int art_ord = reader.GetOrdinal("artID");
                                    int jm_ord = reader.GetOrdinal("jmID");

                                    while (reader.Read())
                                    {
                                        BarcodeCrossRef bcr = new BarcodeCrossRef();
                                        bcr.artID = reader.GetInt32(art_ord);
                                        bcr.barkod = reader.GetString(bar_ord);
                                        bcr.barkodID = reader.GetInt32(barid_ord);
                                        bcr.jmID = reader.GetInt16(jm_ord);
                                        barref.Add(bcr);
                                    }
                                }
                            }
                        }
                        cnx.Close();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Barkod nije očitan iz lokalnog skladišta podataka.", e);
            }
            finally
            {
                aer.Set();
            }

            return barref;
        }

        /// <summary>
        /// Set on the first Dispose call, so later calls do nothing.
        /// </summary>
        protected bool disposing;

        public void Dispose()
        {
            if (!disposing)
            {
                disposing = true;

                if (barkodovi != null)
                {
                    barkodovi.Clear();
                    barkodovi = null;
                }
                aer.Dispose();
            }
        }
    }
}

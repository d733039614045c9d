/*
 * Serves the goods-receipt declarations to print, reading them from two places. One is the
 * received-declarations database view, filtered by print state and time and reduced to one entry
 * per article. The other is the inherited cache of active declarations, filtered by print state.
 * loadDeklaracijeCache refreshes that cache through the base database loader for both the
 * requested article IDs and the keys already cached. registrujDeklaraciju records a print through
 * a stored procedure. It holds the inherited aer event for the whole call, so it runs one at a
 * time with the base class's cache and database lookups.
 */
namespace SolviTec.SELVAROArtikli
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using DataFactories;

    /// <summary>
    /// Klasa koja definiše contaner trenutno aktivnih deklaracija primljene robe.
    /// </summary>
    public class AktivneDeklaracijePrijema : AktivneDeklaracije
    {
        /// <summary>
        /// Pribavlja poslednju aktivnu verziju informacije o svakoj deklaraciji artikla 
        /// iz trenutne liste aktivnih deklaracija.
        /// </summary>
        /// <param name="kvremenu">Kriterijum filtriranja po vremenu promene</param>
        /// <param name="kstamp">Kriterijum filtriranja po statusu štampe</param>
        /// <returns>Aktivne deklaracije</returns>
        public List<DeklaracijaData> getDeklaracijaByKlasifikator(klasifPoVrem kvremenu, klasifPoStanjuStp kstamp
            )
        {
            // This stays null, rather than becoming an empty list, whenever no declaration
            // matches. Callers must handle null.
            List<DeklaracijaData> retVal = null;
            int ord = 0;
            // The sve and danas time filters query the database view, while trenutno reads only
            // what is already in the cache.
            if (kvremenu != klasifPoVrem.trenutno)
            {
                using (var mswmodel = DataFactories.ModelFactory.getMSWModel())
                {
                    mswmodel.Configuration.AutoDetectChangesEnabled = false;
                    mswmodel.Configuration.LazyLoadingEnabled = false;
                    mswmodel.Configuration.ProxyCreationEnabled = false;

                    var query =
                        from ddekl in mswmodel.SELVARO_VW_PrijemiDeklaracije
                        select ddekl;

                    // For sve, neither case matches, so the query keeps every print state.
                    switch (kstamp)
                    {
                        case klasifPoStanjuStp.odstampano:
                            query = query.Where(i => i.printed == true);
                            break;
                        case klasifPoStanjuStp.neodstampano:
                            query = query.Where(i => i.printed == false);
                            break;
                    }

                    if (kvremenu == klasifPoVrem.danas)
                    {
                        // DateTime.Today is local midnight, so danas keeps rows stamped from the
                        // start of the current local day onward.
                        query = query.Where(i => i.timestamp >= DateTime.Today);
                    }

                    // Ukoliko ispunjava neke od uslova
                    var byArt = query.GroupBy(i => i.artID);
                    // Any() runs one query and the foreach below runs the grouping again. A row
                    // that changes in between can differ between the two.
                    if (byArt.Any())
                    {
                        retVal = new List<DeklaracijaData>();
                        foreach (var a in byArt)
                        {
                            // The first row of each group supplies every field. No ordering is
                            // applied, so when an article's rows differ, the one used is whichever
                            // the group yields first.
                            var prvi = a.FirstOrDefault();
                            // Ordinals number the articles in enumeration order, starting at 0, so
                            // three groups get 0, 1 and 2.
                            var deklaracija = new DeklaracijaData
                                                  {
                                                      artID = prvi.artID,
                                                      artikal = prvi.opis,
                                                      artikalno = prvi.artikal,
                                                      barkodstr = prvi.barkod != null ? prvi.barkod : null,
                                                      brojPolice = prvi.adrpolice,
                                                      brojPolice2 = prvi.adrpolice2,
                                                      ordinal = ord++,
                                                      primena = prvi.ProizvOpis,
                                                      proizvodjac = prvi.nazivDobavljaca,
                                                      zemlja = prvi.nazivDrzave
                                                  };

                            retVal.Add(deklaracija);
                        }
                    }
                }
            }
            else
            {
                // The cache is keyed by artID, so each article appears at most once on this path.
                if (this.DeklaracijeCache != null && this.DeklaracijeCache.Count > 0)
                {
                    // Pribavljaju se detalji svih deklaracija
                    IEnumerable<DeklaracijaData> decls = this.DeklaracijeCache.Values.Select(dek => dek);

                    switch (kstamp)
                    {
                        case klasifPoStanjuStp.odstampano:
                            decls = decls.Where(i => i.odstampana == true);
                            break;
                        case klasifPoStanjuStp.neodstampano:
                            decls = decls.Where(i => i.odstampana == false);
                            break;
                    }

                    if (decls.Any())
                    {
                        // Distinct by artID keeps the first declaration seen for each article.
                        // Values come from the cache snapshot in no defined order.
                        retVal = decls.Distinct(new DeklaracijaData.KomparatorByArtID()).ToList();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Učitava deklaracije za zadate artikle u kolekciju trenutno aktivnih artikala.
        /// </summary>
        /// <param name="IDs">Kolekcija ID-jeva artikala.</param>
        public override void loadDeklaracijeCache(int[] IDs)
        {
            // Ukoliko u argumentu nema nijednog ID-ja, nema ni markete u bazi, nista se ne radi.
            if (IDs != null && IDs.Any())
            {
                // The work list is the requested IDs followed by all current cache keys. For
                // example, IDs {5, 7} with cache keys {7, 9} give {5, 7, 7, 9}, a length of 4.
                // Overlapping IDs are loaded more than once.
                int newArrLen = this.DeklaracijeCache.Count + IDs.Count();
                int[] newArr = new int[newArrLen];
                Array.Copy(IDs, newArr, IDs.Length);

                // The cache keys are copied in after the requested IDs, starting at index
                // IDs.Length.
                if (this.DeklaracijeCache.Count > 0)
                {
                    Array.Copy(
                        this.DeklaracijeCache.Select(data => data.Key).ToArray(), 0,
                        newArr, IDs.Length, this.DeklaracijeCache.Count);
                }

                // Pribavljaju se detalji svih deklaracija
                for (int i = 0; i < newArrLen; i++)
                {
                    // Null codes are passed, so the procedure is called without a kodJID filter
                    // and the stored entry gets null tipID and kodJID. The base loader adds with
                    // TryAdd, which leaves an entry whose key is already cached as it was.
                    this.getDeklaracijaByArtIDFromDB(newArr[i], null, null);
                }               
            }
        }

        /// <summary>
        /// Registruje deklaraciju u bazi podataka kao odštampanu.
        /// </summary>
        /// <param name="deklaracija">Deklaracija</param>
        public override void registrujDeklaraciju(DeklaracijaData deklaracija
            )
        {
            try
            {
				// The same event guards the base class's cache and database lookups, so only one
				// of those operations runs while a print is being registered.
				this.aer.WaitOne();

                using (var executionFactory = new MSWSQLConnectionFactory())
                {
                    using (var conn = executionFactory.createConnection())
                    {
                        conn.Open();

                        using (var command = new SqlCommand())
                        {
                            command.Connection = conn;
                            command.CommandText = "SELVARO_P_RegistrujDeklaracijuPrijema";
                            command.CommandType = CommandType.StoredProcedure;
                            // The procedure gets 60 seconds before SqlClient abandons the command.
                            command.CommandTimeout = 60;

                            SqlParameter barkodID = new SqlParameter("barkodID", SqlDbType.Int);
                            SqlParameter praID = new SqlParameter("praID", SqlDbType.Int);
                            SqlParameter kopija = new SqlParameter("kopija", SqlDbType.SmallInt);
                            SqlParameter timestamp = new SqlParameter("timestamp", SqlDbType.DateTime);
                            SqlParameter printed = new SqlParameter("printed", SqlDbType.Bit);
                            SqlParameter dkID = new SqlParameter("dkID", SqlDbType.Int);
                            dkID.Direction = ParameterDirection.Output;

                            // A bkID of 0 means the declaration has no barcode, so barkodID is
                            // passed with no value assigned.
                            if (deklaracija.bkID != 0)
                            {
                                barkodID.Value = deklaracija.bkID;
                            }

                            praID.Value = deklaracija.praID;
                            kopija.Value = deklaracija.brojKopija;
                            // The print time is the client's local clock at registration, not a
                            // time taken from the database.
                            timestamp.Value = DateTime.Now;
                            printed.Value = deklaracija.odstampana;

                            command.Parameters.AddRange(new[] {
                                barkodID, 
						        praID,
                                kopija,
						        timestamp,
						        printed,
                                dkID});

                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                        conn.Dispose();
                        }
                    }
                }
                catch (Exception e) { throw new Exception("Deklaracija nije registrovana.", e); }
            finally
            {
                // The event is signaled again even when registration throws, so later waiters are
                // not blocked. The failure reaches the caller wrapped with the message
                // "Deklaracija nije registrovana".
                this.aer.Set();
            }
        }
    }
}

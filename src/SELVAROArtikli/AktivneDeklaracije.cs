namespace SolviTec.SELVAROArtikli
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading;
    using DataFactories;

    /// <summary>
    /// Klasa koja predstavlja summary kolekcije deklaracija za određeni razlog 
    /// štampe (prijem, promena i slično).
    /// </summary>
    public abstract class AktivneDeklaracije : IDisposable
    {
        /// <summary>
        /// Summary kolekcija trenutno aktivnih deklaracija.
        /// </summary>
        public ConcurrentDictionary<int, DeklaracijaData> DeklaracijeCache
        {
            // The dictionary is handed out directly, and changes made through it do not wait on
            // aer.
            get { return this.deklaracije; }
        }

        /// <summary>
        /// Konstruktor klase aktivne deklaracije. Postavlja AER u SIGNALNO stanje i inicijalizuje 
        /// novu kolekciju DeklaracijaData objekata.
        /// </summary>
        public AktivneDeklaracije()
        {
            // Created signaled so the first WaitOne passes at once. Every WaitOne below is paired
            // with a Set in a finally, so the event works as a lock over cache lookups and
            // database loads. It is not reentrant: a method that already waited and then calls
            // another waiting method blocks forever.
            this.aer = new AutoResetEvent(true);
            this.deklaracije = new ConcurrentDictionary<int, DeklaracijaData>();
        }

        /// <summary>
        /// Učitava deklaracije za zadate artikle u kolekciju trenutno aktivnih artikala.
        /// </summary>
        /// <param name="IDs">Kolekcija ID-jeva</param>
        public abstract void loadDeklaracijeCache(int[] IDs);

        /// <summary>
        /// Registruje deklaraciju u bazi podataka kao odštampanu.
        /// </summary>
        /// <param name="deklaracija">Deklaracija</param>
        public abstract void registrujDeklaraciju(DeklaracijaData deklaracija);

        /// <summary>
        /// Enumeracija koja definiše kriterijum filtriranja za deklaracije u odnosu
        /// na stanje dokumenta kojem deklaracija pripada.
        /// </summary>
        public enum klasifPoStanjuStp { 
            /// <summary>
            /// Sve deklaracije bez obzira na status štampe.
            /// </summary>
            sve, 
            /// <summary>
            /// Samo one koje su odštampane.
            /// </summary>
            odstampano, 
            /// <summary>
            /// Samo one koje samo neodštampane.
            /// </summary>
            neodstampano 
        }
        /// <summary>
        /// Enumeracija koja definiše kriterijum filtriranja za deklaracije u odnosu
        /// na vreme promene.
        /// </summary>
        public enum klasifPoVrem { 
            /// <summary>
            /// Sve deklaracije, bez obzira na vreme promene.
            /// </summary>
            sve, 
            /// <summary>
            /// Danas izmenjene deklaracije.
            /// </summary>
            danas, 
            /// <summary>
            /// Trenutno aktivne deklaracije u kešu.
            /// </summary>
            trenutno 
        }

        /// <summary>
        /// Pribavlja poslednju aktivnu verziju informacije o deklaraciji koja se štampa za određeni bjm i robnu grupu 
        /// iz trenutne liste aktivnih deklaracija. Ukoliko deklaracija ne postoji u ovoj listi, pokušava se 
        /// učitavanje iz baze podataka.
        /// </summary>
        /// <param name="artID">ID artikla.</param>
        /// <param name="kodJID">ID tipa</param>
        /// <param name="tipID">Šifra jezika</param>
        /// <returns>Aktivne deklaracije</returns>
        public DeklaracijaData getDeklaracijaByArtID(int artID, short? kodJID, short? tipID)
        {
            DeklaracijaData deklaracija = null;
            
            // Each of the two calls takes and releases aer on its own. Another thread can
            // therefore add or remove the entry between the cache miss and the database load.
            deklaracija = getDeklaracijaByArtIDFromCache(artID, kodJID, tipID);
            if (deklaracija == null)
            {
                deklaracija = getDeklaracijaByArtIDFromDB(artID, kodJID, tipID);
            }
            return deklaracija;
        }

        /// <summary>
        /// Pribavlja poslednju aktivnu verziju informacije o deklaraciji koja se štampa za određeni bjm i robnu grupu 
        /// iz trenutne liste aktivnih deklaracija.
        /// </summary>
        /// <param name="artID">ID artikla.</param>
        /// <param name="kodJID">ID tipa</param>
        /// <param name="tipID">Šifra jezika</param>
        /// <returns>Aktivne deklaracije</returns>
        public DeklaracijaData getDeklaracijaByArtIDFromCache(int artID, short? kodJID, short? tipID)
        {            
            DeklaracijaData retVal = null;

            this.aer.WaitOne();

            try
            {
                // A cached entry only counts when both kodJID and tipID match. Nullable comparison
                // treats null as equal only to null, so an entry stored with tipID null does not
                // match a request with a non-null tipID.
                // The key check and the read are one step, since the dictionary is also
                // changed through DeklaracijeCache without waiting on aer.
                if (this.deklaracije.TryGetValue(artID, out retVal))
                {
                    if(!(retVal.kodJID == kodJID && retVal.tipID == tipID))
                    {
                        // A mismatched entry is evicted (unless another thread removed it first)
                        // and null is returned, so getDeklaracijaByArtID reloads it from the
                        // database with the requested codes.
                        this.deklaracije.TryRemove(artID, out retVal);
                        retVal = null;
                    }                        
                }
            }
            catch (Exception e) { throw e; }
            finally
            {
                this.aer.Set();
            }

            return retVal;
        }

        /// <summary>
        /// Pribavlja sve deklaracije po jednu svakog artikla.
        /// </summary>
        /// <returns>Sve deklaracije</returns>
        public List<DeklaracijaData> getSveDeklaracijePoArtiklima(
            )
        {
            // Returns null, not an empty list, when the procedure yields no rows. This method
            // neither waits on aer nor touches the cache.
            List<DeklaracijaData> retVal = null;
            using (var executionFactory = new MSWSQLConnectionFactory())
            {
                using (var conn = executionFactory.createConnection())
                {
                    conn.Open();
                    using (var proc = new SqlCommand())
                    {
                        proc.Connection = conn;
                        proc.CommandType = CommandType.StoredProcedure;
                        proc.CommandText =
                            "SELVARO_P_PribaviDeklZaSveArt";
                        // Rows are numbered 0, 1, 2 and so on in reader order. tipID and kodJID
                        // stay null from the constructor, and barkod is left unset.
                        int ord = 0;
                        var reader = proc.ExecuteReader();
                        if (reader.HasRows)
                        {
                            retVal = new List<DeklaracijaData>();
                            int ArtikalIDOrd = reader.GetOrdinal("artID");
                            int artikalOrd = reader.GetOrdinal("artikal");
                            int opisOrd = reader.GetOrdinal("opis");
                            int adrpoliceOrd = reader.GetOrdinal("adrpolice");
                            int adrpolice2Ord = reader.GetOrdinal("adrpolice2");
                            int primenaOrd = reader.GetOrdinal("ProizvOpis");
                            int proizvodjacOrd = reader.GetOrdinal("nazivDobavljaca");
                            int zemljaOrd = reader.GetOrdinal("nazivDrzave");
                            int barkodstrOrd = reader.GetOrdinal("barkod");
                            while (reader.Read())
                            {
                                var deklaracija = new DeklaracijaData
                                {
                                    artID = reader.IsDBNull(ArtikalIDOrd) ? 0 : reader.GetInt32(ArtikalIDOrd),
                                    artikal = reader.IsDBNull(opisOrd) ? null : reader.GetString(opisOrd),
                                    artikalno = reader.IsDBNull(artikalOrd) ? null : reader.GetString(artikalOrd),
                                    barkodstr = reader.IsDBNull(barkodstrOrd) ? null : reader.GetString(barkodstrOrd),
                                    brojPolice = reader.IsDBNull(adrpoliceOrd) ? null : reader.GetString(adrpoliceOrd),
                                    brojPolice2 = reader.IsDBNull(adrpolice2Ord) ? null : reader.GetString(adrpolice2Ord),
                                    ordinal = ord++,
                                    primena = reader.IsDBNull(primenaOrd) ? null : reader.GetString(primenaOrd),
                                    proizvodjac = reader.IsDBNull(proizvodjacOrd) ? null : reader.GetString(proizvodjacOrd),
                                    zemlja = reader.IsDBNull(zemljaOrd) ? null : reader.GetString(zemljaOrd)
                                };

                                retVal.Add(deklaracija);
                            }
                        }
                    }

                    conn.Close();
                    conn.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Pribavlja informaciju o deklaraciji koja se štampa za određeni bjm i robnu grupu iz baze podataka.
        /// </summary>
        /// <param name="artID">ID artikla.</param>
        /// <param name="kodJID">ID tipa</param>
        /// <param name="tipID">Šifra jezika</param>
        /// <returns>Deklaracija koja se štampa za određeni bjm i robnu grupu učitana iz baze podataka ili null.</returns>
        public DeklaracijaData getDeklaracijaByArtIDFromDB(int artID, short? kodJID, short? tipID)
        {
            DeklaracijaData decl = null;

            this.aer.WaitOne();

            try
            {
                using (var mswModel = DataFactories.ModelFactory.getMSWModel())
                {
                    mswModel.Configuration.AutoDetectChangesEnabled = false;
                    mswModel.Configuration.LazyLoadingEnabled = true;

                    // Only artID and kodJID reach the procedure, and only its first row is used.
                    // tipID is never sent; it is copied onto the result as given.
                    SELVARO_P_GetDeklaracijaByArtID_Result deklaracijaData =
                        mswModel.SELVARO_P_GetDeklaracijaByArtID(artID, kodJID).FirstOrDefault();

                    if (deklaracijaData != null)
                    {
                        decl = new DeklaracijaData
                            {
                                artID = deklaracijaData.artID,
                                artikal = deklaracijaData.opis,
                                artikalno = deklaracijaData.artikal,    
                                barkodstr = null,
                                brojPolice = deklaracijaData.adrpolice,
                                brojPolice2 = deklaracijaData.adrpolice2,
                                ordinal = 0,
                                primena = deklaracijaData.ProizvOpis,
                                proizvodjac = deklaracijaData.dobavljac,
                                zemlja = deklaracijaData.drzava,
                                tipID = tipID,
                                kodJID = deklaracijaData.kodJID
                            };

                        // An existing cache entry, even one added by another thread after this
                        // lookup began, is never replaced here, yet the freshly built object is
                        // still returned. The cached one stays until a code mismatch in the cache
                        // lookup evicts it.
                        this.deklaracije.TryAdd(decl.artID, decl);
                    }
                    mswModel.Dispose();
                }
            }
            catch (Exception e) { throw e; }
            finally
            {
                this.aer.Set();
            }

            return decl;
        }

        /// <summary>
        /// Događaj za sinhronizaciju pristupa kolekciji aktivnih deklaracija.
        /// </summary>
        protected AutoResetEvent aer;

        /// <summary>
        /// Kolekcija trenutno aktivnih deklaracija aktivnih razloga za štampu deklaracija.
        /// </summary>
        protected ConcurrentDictionary<int, DeklaracijaData> deklaracije;

        /// <summary>
        /// Makes a second Dispose call do nothing instead of clearing and disposing again.
        /// </summary>
        private bool disposing;

        /// <summary>
        /// Oslobađa alocirane resurse.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposing)
            {
                this.disposing = true;

                // After this, any method that waits on aer throws ObjectDisposedException.
                this.deklaracije.Clear();
                this.aer.Dispose();
            }
        }
    }
}

/*
 * Watches four entity kinds (popisi, popisi stanice, popisi linije, stanice) for changes. For each
 * enabled kind it stores a rowversion threshold and a line count, and it asks stored procedures
 * for rows newer than the threshold. startPolling first loads the current maxima with
 * updateMaxVersions. Each runPolls cycle then snapshots the stored values, refreshes them, fetches
 * changed IDs against the snapshot, sets bits in changeFlags and raises gotChanges with a
 * PopisChangeArgs; a handler that clears ChangesProcessed makes the cycle restore the snapshot.
 * All queries share one lazily created connection factory that reloadKonfak replaces periodically.
 */
using BasicUtils;
using System;
using System.Collections.Generic;
using System.Data;
using SolviTec.DataFactories;
using System.Data.SqlClient;
using SolviTec.MSW;

namespace SolviTec.Popis
{


    /// <summary>
    /// Carries one cycle's results to gotChanges handlers. ChangesProcessed starts true; a handler
    /// sets it false to reject the changes. runPolls then keeps the previous thresholds and counts,
    /// so the same changes are reported again next cycle.
    /// </summary>
    public class PopisChangeArgs: EventArgs
    {

        bool changesOk = true;
        public bool ChangesProcessed { get { return changesOk; } set { changesOk = value; } }

        /// <summary>
        /// An ID array is null when its query returned no rows, so a set bit with a null array
        /// means only the line count changed.
        /// </summary>
        public PopisChangePoller.CHANGED_ENTITY changeFlags { get; set; }

        public int[] popIDs { get; set; }
        public int[] stnIDs { get; set; }
        public int[] popaIDs { get; set; }

        public PopisChangePoller.PopStanID[] popstIDs { get; set; }
        /// <summary>
        /// Counts read this cycle; 0 for entities that are not polled.
        /// </summary>
        public int? Plinecount { get; set; }
        public int? PSlinecount { get; set; }
        public int? PLlinecount { get; set; }
        public int? STlinecount { get; set; }


    }

    public class PopisChangePoller: DataChangePoller
    {
        /// <summary>
        /// Chosen at construction. Each flag gates both the maximum-version read and the change
        /// query for its entity, and when all are false runPolls queries nothing.
        /// </summary>
        public bool pollPopisi { get; set; }
        public bool pollPopisiStanice { get; set; }
        public bool pollLinijePopisa { get; set; }
        public bool pollStanice { get; set; }

        /// <summary>
        /// Results of the latest change query per entity, reassigned only when that entity is
        /// polled; null when the procedure returned no rows.
        /// </summary>
        public int[] popIDs { get; set; }
        public int[] stnIDs { get; set; }
        public int[] popaIDs { get; set; }

        public PopStanID[] popstIDs { get; set; }

        /// <summary>
        /// Rowversion thresholds, one per entity. updateMaxVersions sets only those of polled
        /// entities, and runPolls passes the values stored before its refresh as vthreshold.
        /// </summary>
        private byte[] Pversion { get; set; }
        private byte[] PSversion { get; set; }
        private byte[] PLversion { get; set; }
        private byte[] STversion { get; set; }

        /// <summary>
        /// Line counts from the last accepted read. While one is null, the int-to-nullable
        /// comparison in runPolls is unequal, so that entity is flagged.
        /// </summary>
        private int? Plinecount { get; set; }
        private int? PSlinecount { get; set; }
        private int? PLlinecount { get; set; }
        private int? STlinecount { get; set; }

        /// <summary>
        /// Reset at the start of every runPolls and on failure, so after a cycle it holds only that
        /// cycle's bits.
        /// </summary>
        public PopisChangePoller.CHANGED_ENTITY changeFlags = CHANGED_ENTITY.none;
        public event EventHandler<PopisChangeArgs> gotChanges;

        /// <summary>
        /// Created lazily and shared by every query; only reloadKonfak creates or replaces it.
        /// </summary>
        private MSWSQLConnectionFactory konfak = null;

        public PopisChangePoller(bool pollpopisi, bool pollpopisistanice, bool polllinijepopisa, bool pollstanice, int interval): base(interval)
        {
            pollPopisi = pollpopisi;
            pollPopisiStanice = pollpopisistanice;
            pollLinijePopisa = polllinijepopisa;
            pollStanice = pollstanice;
            Interval = interval;
        }

        #region Implementation
        /// <summary>
        /// Creates the factory on first use. Afterwards, once the inherited cycle_count exceeds
        /// 100, it resets that counter to 0 and disposes and replaces the factory. It runs before
        /// every query, so the counter is checked several times per cycle.
        /// </summary>
        private void reloadKonfak()
        {
            if (konfak == null)
                konfak = new MSWSQLConnectionFactory();
            else
                if (cycle_count > 100)
                {
                    cycle_count = 0;
                    konfak.Dispose();
                    konfak = new MSWSQLConnectionFactory();
                }
        }
        /// <summary>
        /// Loads the current maxima before the base class starts polling, so the first cycle
        /// compares against the versions present at start. If that read throws, base.startPolling
        /// is not reached.
        /// </summary>
        public override void startPolling()
        {
            updateMaxVersions();
            base.startPolling();
        }

        /// <summary>
        /// Calls one procedure with the four poll flags as inputs and a version and a count output
        /// per entity, then stores the outputs only for polled entities. A failure, including a
        /// cast that meets DBNull, is rethrown wrapped with the original as inner exception. Values
        /// stored before it stay changed until runPolls restores them.
        /// </summary>
        public void updateMaxVersions()
        {
            try
            {
                reloadKonfak();
                using (var konekcija = konfak.createConnection())
                {
                    konekcija.Open();
                    using (var komanda = new SqlCommand())
                    {
                        komanda.CommandText = "MSW_P_S_PopPopsPoplStn_getMaxV";
                        komanda.CommandType = CommandType.StoredProcedure;
                        komanda.Connection = konekcija;
                        komanda.CommandTimeout = Preferences.SQLCommandTimeout;

                        SqlParameter parpollPopisi = new SqlParameter("pollPopisi", pollPopisi);
                        SqlParameter parpollPopisiStanice = new SqlParameter("pollPopisiStanice", pollPopisiStanice);
                        SqlParameter parpollLinijePopisa = new SqlParameter("pollLinijePopisa", pollLinijePopisa);
                        SqlParameter parpollStanice = new SqlParameter("pollStanice", pollStanice);

                        // SqlDbType.Timestamp is SQL Server's rowversion, returned as an 8-byte
                        // array.
                        SqlParameter parvPopisi = new SqlParameter("vPopisi", SqlDbType.Timestamp);
                        SqlParameter parvPopisiStanice = new SqlParameter("vPopisiStanice", SqlDbType.Timestamp);
                        SqlParameter parvLinijePopisa = new SqlParameter("vLinijePopisa", SqlDbType.Timestamp);
                        SqlParameter parvStanice = new SqlParameter("vStanice", SqlDbType.Timestamp);

                        SqlParameter parlcPopisi = new SqlParameter("lcPopisi", SqlDbType.Int);
                        SqlParameter parlcPopisiStanice = new SqlParameter("lcPopisiStanice", SqlDbType.Int);
                        SqlParameter parlcLinijePopisa = new SqlParameter("lcLinijePopisa", SqlDbType.Int);
                        SqlParameter parlcStanice = new SqlParameter("lcStanice", SqlDbType.Int);

                        parvPopisi.Direction = ParameterDirection.Output;
                        parvPopisiStanice.Direction = ParameterDirection.Output;
                        parvLinijePopisa.Direction = ParameterDirection.Output;
                        parvStanice.Direction = ParameterDirection.Output;

                        parlcPopisi.Direction= ParameterDirection.Output;
                        parlcPopisiStanice.Direction = ParameterDirection.Output;
                        parlcLinijePopisa.Direction = ParameterDirection.Output;
                        parlcStanice.Direction = ParameterDirection.Output;

                        komanda.Parameters.AddRange(new SqlParameter[] { parpollPopisi, parpollPopisiStanice, parpollLinijePopisa, parpollStanice, parvPopisi, parvPopisiStanice, parvLinijePopisa, parvStanice, parlcPopisi, parlcPopisiStanice, parlcLinijePopisa, parlcStanice });
                        komanda.ExecuteNonQuery();

                        if (pollPopisi)
                        {
                            Pversion = (byte[])parvPopisi.Value;
                            Plinecount = (int)parlcPopisi.Value;
                        }
                        if (pollPopisiStanice)
                        {
                            PSversion = (byte[])parvPopisiStanice.Value;
                            PSlinecount = (int)parlcPopisiStanice.Value;
                        }
                        if(pollLinijePopisa)
                        {
                            PLversion = (byte[])parvLinijePopisa.Value;
                            PLlinecount = (int)parlcLinijePopisa.Value;
                        }
                        if (pollStanice)
                        {
                            STversion = (byte[])parvStanice.Value;
                            STlinecount = (int)parlcStanice.Value;
                        }
                    }
                    konekcija.Close();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Došlo je do greške prilikom provere max verzija dokumenata. \n\r" + e.Message, e);  
            }


        }

        /// <summary>
        /// Runs the named procedure with vthreshold set to the given version and returns the first
        /// column of its first result set as int IDs, or null rather than an empty array when there
        /// are no rows. The count comes from the first row of a second result set; it is 0 when
        /// that value is NULL or no second set exists. Errors are rethrown wrapped with the
        /// procedure name.
        /// </summary>
        protected int[] ucitajIDoveIzmenjenih(string procedura, byte[] pragVerzije, out int linecount)
        {
            int[] obradjenidokumenti = null;
            linecount = 0;
            try
            {
                reloadKonfak();
                using (var konekcija = konfak.createConnection())
                {
                    konekcija.Open();
                    using (var komanda = new SqlCommand())
                    {
                        komanda.CommandText = procedura;
                        komanda.CommandType = CommandType.StoredProcedure;
                        komanda.Connection = konekcija;
                        komanda.CommandTimeout = Preferences.SQLCommandTimeout;
                        SqlParameter parthr = new SqlParameter("vthreshold", pragVerzije);
                        komanda.Parameters.Add(parthr);
                        using (SqlDataReader dr = komanda.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                List<int> docIList = new List<int>();
                                while (dr.Read())
                                    docIList.Add(dr.GetInt32(0));
                                obradjenidokumenti = docIList.ToArray();
                                docIList.Clear();
                            }
                            if(dr.NextResult())
                            {
                                dr.Read();
                                linecount = dr.IsDBNull(0) ? 0 : dr.GetInt32(0);
                            }

                            dr.Close();
                        }
                    }
                    konekcija.Close();
                }
            }
            catch (Exception e)
            {
                obradjenidokumenti = null; 
                throw new Exception("Došlo je do greške prilikom izvršavanja procedure '" + procedura + "' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + e.Message, e);
            }

            return obradjenidokumenti;
        }
        /// <summary>
        /// Same pattern as ucitajIDoveIzmenjenih with a fixed procedure, but each row yields a
        /// popis and station pair. The second column is read with GetInt16, so it must arrive as a
        /// 16-bit integer.
        /// </summary>
        protected PopStanID[] ucitajIDoveIzmenjPS( byte[] pragVerzije, out int linecount)
        {
            PopStanID[] obradjenidokumenti = null;
            linecount = 0;
            try
            {
                reloadKonfak();
                using (var konekcija = konfak.createConnection())
                {
                    konekcija.Open();
                    using (var komanda = new SqlCommand())
                    {
                        komanda.CommandText = "MSW_P_S_GetChanged_PopisiStanice"; 
                        komanda.CommandType = CommandType.StoredProcedure;
                        komanda.Connection = konekcija;
                        komanda.CommandTimeout = Preferences.SQLCommandTimeout;
                        SqlParameter parthr = new SqlParameter("vthreshold", pragVerzije);
                        komanda.Parameters.Add(parthr);
                        using (SqlDataReader dr = komanda.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                List<PopStanID> docIList = new List<PopStanID>();
                                while (dr.Read())
                                    docIList.Add(new PopStanID { popID= dr.GetInt32(0), stnID = dr.GetInt16(1) });
                                obradjenidokumenti = docIList.ToArray();
                                docIList.Clear();
                            }
                            if (dr.NextResult())
                            {
                                dr.Read();
                                linecount = dr.IsDBNull(0) ? 0 : dr.GetInt32(0);
                            }

                            dr.Close();
                        }
                    }
                    konekcija.Close();
                }
            }
            catch (Exception e)
            {
                obradjenidokumenti = null;
                throw new Exception("Došlo je do greške prilikom izvršavanja procedure 'MSW_P_S_GetChanged_PopisiStanice' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + e.Message, e);
            }

            return obradjenidokumenti;
        }
        /// <summary>
        /// One poll cycle. An entity is flagged when changed IDs exist or its current line count
        /// differs from the stored one. For example, a stored count of 120 and a current count of
        /// 118 with no newer rows still flags it. The next thresholds are read before the changed
        /// rows, so a row that changes while they are read or handled is reported on the next
        /// cycle; they are kept only when OnGotChanges accepts the changes, so a failed cycle is
        /// retried against the same versions.
        /// </summary>
        protected override void runPolls()
        {
            // Cleared first so bits from the previous cycle never leak into this one.
            changeFlags = CHANGED_ENTITY.none;
            int ctPop =0, ctPst=0, ctPopl=0,  ctStn=0;
            // Snapshot taken before updateMaxVersions overwrites the stored values. The old
            // versions serve as thresholds for the change queries, and the whole snapshot is what
            // finally restores when the changes are not accepted.
            byte[] vPop = Pversion, vPst = PSversion, vPopl = PLversion, vStn = STversion;
            int? lcPop = Plinecount, lcPst = PSlinecount, lcPopl = PLlinecount, lcStn = STlinecount;
            bool prihvaceno = false;

            base.runPolls();

            try
            {
                if (pollPopisi || pollPopisiStanice || pollLinijePopisa || pollStanice)
                {
                    reloadKonfak();
                    updateMaxVersions();
                    using (konfak.createConnection())
                    {
                        if(pollPopisi)
                        {
                            popIDs = ucitajIDoveIzmenjenih("MSW_P_S_GetChanged_Popisi", vPop, out ctPop);
                            if (popIDs != null || ctPop != lcPop)
                                changeFlags |= CHANGED_ENTITY.popisi;
                        }
                        if (pollPopisiStanice)
                        {
                            popstIDs = ucitajIDoveIzmenjPS(vPst, out ctPst);
                            if (popstIDs != null || ctPst != lcPst)
                                changeFlags |= CHANGED_ENTITY.popisistanice;
                        }
                        if (pollLinijePopisa)
                        {
                            popaIDs = ucitajIDoveIzmenjenih("MSW_P_S_GetChanged_PopisiLinijeZadaci", vPopl, out ctPopl);
                            if (popaIDs != null || ctPopl != lcPopl)
                                changeFlags |= CHANGED_ENTITY.popisilinije;
                        }
                        if (pollStanice)
                        {
                            stnIDs = ucitajIDoveIzmenjenih("MSW_P_S_GetChanged_Stanice", vStn, out ctStn);
                            if (stnIDs != null || ctStn != lcStn)
                                changeFlags |= CHANGED_ENTITY.stanice;
                        }
                    }

                    // The event is raised only if some bit is set. With no subscriber OnGotChanges
                    // returns true, so the new values are kept; with nothing flagged prihvaceno
                    // stays false and finally puts back the snapshot.
                    prihvaceno = changeFlags > 0 &&
                        OnGotChanges(new PopisChangeArgs() { changeFlags = changeFlags, popIDs = popIDs, popaIDs=popaIDs, stnIDs= stnIDs, popstIDs = popstIDs, Plinecount= ctPop, PLlinecount = ctPopl, PSlinecount = ctPst, STlinecount= ctStn});

                }
            }
            catch (Exception e)
            {
                // Clears the flags so a failed cycle reports nothing, then rethrows; finally still
                // runs and restores the snapshot.
                changeFlags = CHANGED_ENTITY.none;
                throw e;
            }
            finally
            {
                if (!prihvaceno)
                {
                    Pversion = vPop; PSversion = vPst; PLversion = vPopl; STversion = vStn;
                    Plinecount = lcPop; PSlinecount = lcPst; PLlinecount = lcPopl; STlinecount = lcStn;
                }
            }
        }


        /// <summary>
        /// Copies the delegate so the null check and the call use the same invocation list. Every
        /// subscriber receives the same args object, and ChangesProcessed is read after all of them
        /// return, so the last value written decides.
        /// </summary>
        private bool OnGotChanges(PopisChangeArgs eargs)
        {
            var handler = gotChanges;
            if (handler != null)
            {
                handler(this, eargs);
                return eargs.ChangesProcessed;
            }
            else
                return true;
        }
        #endregion

        /// <summary>
        /// Byte-backed bit flags; runPolls tests for any change with changeFlags &gt; 0.
        /// </summary>
        [Flags]
        public enum CHANGED_ENTITY : byte { none=0, popisi=0x1, popisistanice=0x2, popisilinije=0x4, stanice=0x8 }
        /// <summary>
        /// Identifies one station within one popis; the fields are nullable, though
        /// ucitajIDoveIzmenjPS always fills both.
        /// </summary>
        public struct PopStanID
        {
            public int? popID;
            public short? stnID;
        }

        public override void Dispose()
        {
            base.Dispose();

        }
    }
}

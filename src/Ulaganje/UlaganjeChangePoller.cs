/*
 * Detects database changes by comparing, for each enabled group, a stored max row version and row
 * count against what stored procedures report. startPolling records the first baseline through
 * updateMaxVersions. Each runPolls cycle saves that baseline and fetches a new one. It then asks
 * each GetChanged procedure for the IDs changed since the saved version plus a current row count,
 * setting changeFlags when IDs come back or the count differs. The results go to gotChanges;
 * unless a change set is accepted, the saved baseline is restored so the same changes come up
 * again. Every query goes through one MSWSQLConnectionFactory that reloadKonfak renews once
 * cycle_count exceeds 100.
 */
using SolviTec.DataFactories;
using SolviTec.Popis;
using SolviTec.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace SolviTec.Ulaganje
{
    public class UlaganjeChangePoller: DataChangePoller
    {
        /// <summary>
        /// Flags values combine with |, so one cycle can report several groups at once, e.g.
        /// prijemi | prijemilinije is 9.
        /// </summary>
        [Flags]public enum CHANGED_ENTITY : byte { none = 0, prijemi = 1, prijemihederi = 2, prijemistanice = 4, prijemilinije = 8, stanice = 64 };
        /// <summary>
        /// Reset to none at the start of each runPolls and again if the cycle fails; holds the
        /// groups found changed in the last cycle.
        /// </summary>
        public CHANGED_ENTITY changeFlags;
        /// <summary>
        /// Created on first use by reloadKonfak and shared by every query this poller makes.
        /// </summary>
        private MSWSQLConnectionFactory konfak;

        /// <summary>
        /// pollPrijemi covers two groups at once: both the prijemi and the prijemihederi versions
        /// and change lists.
        /// </summary>
        public bool pollPrijemi { get; set; }
        public bool pollPrijemiStanice { get; set; }
        public bool pollLinijePrijema { get; set; }
        public bool pollStanice { get; set; }
        /// <summary>
        /// Results of the last cycle; each is overwritten only when its group is polled, so a
        /// disabled group keeps its previous value (null unless set) and that value is still passed
        /// to gotChanges.
        /// </summary>
        public string[] brojeviIspDob { get; set; }

        public int[] prIDs { get; set; }
        public int[] stnIDs { get; set; }
        public int[] praIDs { get; set; }
        public UlgStanID[] prstIDs { get; set; }

        /// <summary>
        /// Change result for prijemi: prIDs is a list and may repeat an ID, while BrIspDob holds
        /// each delivery number once.
        /// </summary>
        public class PrIdBr
        {
            public List<int> prIDs { get; set; }
            public HashSet<string> BrIspDob { get; set; }

            public PrIdBr()
            {
                this.BrIspDob = new HashSet<string>();
                this.prIDs = new List<int>();
            }
        }
        /// <summary>
        /// One changed pairing of prID and stnID, read from the two columns of the PrijemiStanice
        /// change procedure.
        /// </summary>
        public struct UlgStanID
        {
            public int? prID;
            public short? stnID;
        };

        /// <summary>
        /// Baseline max version per group, read from varbinary(8) output parameters; null when the
        /// procedure returns DBNull, and used as the vthreshold of the next GetChanged call.
        /// </summary>
        byte[] Pversion { get; set; }
        byte[] PHversion { get; set; }
        byte[] PSversion { get; set; }
        byte[] PLversion { get; set; }
        byte[] STversion { get; set; }

        /// <summary>
        /// Baseline row count per group; null until updateMaxVersions has read that group, and
        /// runPolls treats any count compared with null as a change.
        /// </summary>
        int? Plinecount { get; set; }
        int? PHlinecount { get; set; }
        int? PSlinecount { get; set; }
        int? PLlinecount { get; set; }
        int? STlinecount { get; set; }

        /// <summary>
        /// Raised by runPolls only when changeFlags is not empty; a handler that leaves
        /// ChangesProcessed false makes the same changes be reported again on the next cycle.
        /// </summary>
        public event EventHandler<UlaganjeChangeArgs> gotChanges;

        public UlaganjeChangePoller( bool pollprijemi, bool pollprijemistanice,  bool polllinijeprijema, bool pollstanice, int interval)
            : base(interval)
        {
            pollPrijemi = pollprijemi;
            pollPrijemiStanice = pollprijemistanice;
            pollLinijePrijema = polllinijeprijema;
            pollStanice = pollstanice;
            Interval = interval;
        }

        /// <summary>
        /// Creates the factory lazily. Once cycle_count exceeds 100 it disposes and replaces the
        /// factory and resets cycle_count to 0, so one factory is not kept for the poller's whole
        /// lifetime.
        /// </summary>
        private void reloadKonfak()
        {
            if (konfak == null)
            {
                konfak = new MSWSQLConnectionFactory();
            }
            else
            {
                if (cycle_count > 100)
                {
                    cycle_count = 0;
                    konfak.Dispose();
                    konfak = new MSWSQLConnectionFactory();
                }
            }
        }

        /// <summary>
        /// Records the baseline before polling starts, so the first cycle compares against the
        /// state at this call rather than against null versions.
        /// </summary>
        public override void startPolling()
        {
            updateMaxVersions();
            base.startPolling();
        }

        /// <summary>
        /// One stored procedure returns the max version and row count of every group as output
        /// parameters; only the fields of enabled groups are stored, and the others keep their
        /// values.
        /// </summary>
        public void updateMaxVersions()
        {
            try
            {
                reloadKonfak();
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oCmd.CommandText = "MSW_P_S_PriPriSPrilStn_getMaxV";
                        oCmd.CommandType = CommandType.StoredProcedure;
                        oCmd.Connection = conn;
                        oCmd.CommandTimeout = Preferences.SQLCommandTimeout;

                        SqlParameter vpPrijemi = new SqlParameter("pollPrijemi", pollPrijemi);
                        SqlParameter vpPrijemiStanice = new SqlParameter("pollPrijemiStanice", pollPrijemiStanice);
                        SqlParameter vpLinije = new SqlParameter("pollLinijePrijema", pollLinijePrijema);
                        SqlParameter vpStanice = new SqlParameter("pollStanice", pollStanice);

                        SqlParameter ovpPrijemi = new SqlParameter("vPrijemi", SqlDbType.VarBinary, 8);
                        SqlParameter ovpPrijemiH = new SqlParameter("vPrijemiHederi", SqlDbType.VarBinary, 8);
                        SqlParameter ovpPrijemiS = new SqlParameter("vPrijemiStanice", SqlDbType.VarBinary, 8); 
                        SqlParameter ovpPrijemiL = new SqlParameter("vLinijePrijema", SqlDbType.VarBinary, 8);
                        SqlParameter ovpStanice = new SqlParameter("vStanice", SqlDbType.VarBinary, 8);
                        
                        SqlParameter olinecountPr = new SqlParameter("lcPrijemi", SqlDbType.Int);
                        SqlParameter olinecountPrH = new SqlParameter("lcPrijemiHederi", SqlDbType.Int);
                        SqlParameter olinecountPrS = new SqlParameter("lcPrijemiStanice", SqlDbType.Int);
                        SqlParameter olinecountLin = new SqlParameter("lcLinijePrijema", SqlDbType.Int);
                        SqlParameter olinecountStc = new SqlParameter("lcStanice", SqlDbType.Int);

                        ovpPrijemi.Direction = ParameterDirection.Output;
                        ovpPrijemiH.Direction = ParameterDirection.Output;
                        ovpPrijemiS.Direction = ParameterDirection.Output;
                        ovpPrijemiL.Direction = ParameterDirection.Output;
                        ovpStanice.Direction = ParameterDirection.Output;

                        olinecountPr.Direction = ParameterDirection.Output;
                        olinecountPrH.Direction = ParameterDirection.Output;
                        olinecountPrS.Direction = ParameterDirection.Output;
                        olinecountLin.Direction = ParameterDirection.Output;
                        olinecountStc.Direction = ParameterDirection.Output;
                        oCmd.Parameters.AddRange(new SqlParameter[] { vpPrijemi, vpPrijemiStanice, vpLinije, vpStanice, ovpPrijemi, ovpPrijemiH, ovpPrijemiS, ovpPrijemiL, ovpStanice, olinecountPr, olinecountPrH, olinecountPrS, olinecountLin, olinecountStc });
                        oCmd.ExecuteNonQuery();

                        // The int casts throw InvalidCastException if the procedure returns DBNull
                        // for an enabled group's count; the catch below wraps that error.
                        if (pollPrijemi)
                        {
                            Pversion = ovpPrijemi.Value != DBNull.Value ? (byte[])ovpPrijemi.Value : null;
                            Plinecount = (int)olinecountPr.Value;

                            PHversion = ovpPrijemiH.Value != DBNull.Value ? (byte[])ovpPrijemiH.Value : null;
                            PHlinecount = (int)olinecountPrH.Value;
                        }
                        if (pollPrijemiStanice)
                        {
                            PSversion = ovpPrijemiS.Value != DBNull.Value ? (byte[])ovpPrijemiS.Value : null;
                            PSlinecount = (int)olinecountPrS.Value;
                        }
                        if (pollLinijePrijema)
                        {
                            PLversion = ovpPrijemiL.Value != DBNull.Value ? (byte[])ovpPrijemiL.Value : null;
                            PLlinecount = (int)olinecountLin.Value;
                        }
                        if (pollStanice)
                        {
                            STversion = ovpStanice.Value != DBNull.Value ? (byte[])ovpStanice.Value : null;
                            STlinecount = (int)olinecountStc.Value;
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception exc)
            {
                // The original error stays as InnerException; runPolls lets it propagate, and its
                // finally then restores the saved baseline.
                throw new Exception("Došlo je do greške prilikom provere max verzija ulaganja. \n\r" + exc.Message, exc);
            }
        }

        /// <summary>
        /// Runs procedura with the saved version as vthreshold. The first result set lists changed
        /// IDs in column 0, and the second, if present, gives the current row count in its first
        /// row. Returns null, not an empty array, when no IDs came back, and callers test for that.
        /// </summary>
        protected int[] ucitajIDoveIzmenjenih(string procedura, byte[] pragVerzije, out int linecount)
        {
            int[] retVal = null;
            linecount = 0;
            try
            {
                reloadKonfak();
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oCmd.CommandText = procedura;
                        oCmd.CommandType = CommandType.StoredProcedure;
                        oCmd.Connection = conn;
                        oCmd.CommandTimeout = Preferences.SQLCommandTimeout;

                        SqlParameter vthreshold = new SqlParameter("vthreshold", pragVerzije);
                        oCmd.Parameters.Add(vthreshold);

                        using (SqlDataReader reader = oCmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                List<int> tmpint = new List<int>();
                                while (reader.Read())
                                {
                                    tmpint.Add(reader.GetInt32(0));
                                }
                                retVal = tmpint.ToArray();
                                tmpint.Clear();
                            }

                            // linecount stays 0 when there is no second result set or its value is
                            // DBNull. runPolls compares that 0 with the stored count, so for
                            // example 0 against a stored 12 flags the group.
                            if (reader.NextResult())
                            {
                                reader.Read();
                                linecount = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                            }
                            reader.Close();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception exc)
            {
                retVal = null;
                throw new Exception("Došlo je do greške prilikom izvršavanja procedure '" + procedura + "' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + exc.Message, exc);
            }
            return retVal;
        }

        /// <summary>
        /// Same protocol as ucitajIDoveIzmenjenih, but each row also carries a delivery number in
        /// column 1, gathered once each into BrIspDob; returns null when no rows came back.
        /// </summary>
        protected PrIdBr ucitajIDoveIzmenjenihPrijema(string procedura, byte[] pragVerzije, out int linecount)
        {
            PrIdBr retVal = null;
            linecount = 0;
            try
            {
                reloadKonfak();
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oCmd.CommandText = procedura;
                        oCmd.CommandType = CommandType.StoredProcedure;
                        oCmd.Connection = conn;
                        oCmd.CommandTimeout = Preferences.SQLCommandTimeout;

                        SqlParameter vthreshold = new SqlParameter("vthreshold", pragVerzije);
                        oCmd.Parameters.Add(vthreshold);
                        using (SqlDataReader reader = oCmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                retVal = new PrIdBr();
                                while (reader.Read())
                                {
                                    retVal.prIDs.Add(reader.GetInt32(0));
                                    // GetString throws for a DBNull delivery number, which ends
                                    // the call through the catch below.
                                    string brojIspDob = reader.GetString(1);
                                    if (!retVal.BrIspDob.Contains(brojIspDob)) retVal.BrIspDob.Add(brojIspDob);
                                }
                            }

                            if (reader.NextResult())
                            {
                                reader.Read();
                                linecount = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                            }
                            reader.Close();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception exc)
            {
                retVal = null;
                throw new Exception("Došlo je do greške prilikom izvršavanja procedure '" + procedura + "' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + exc.Message, exc);
            }
            return retVal;
        }

        /// <summary>
        /// Same protocol with a fixed procedure, reading each row as an int prID and a short stnID;
        /// a column of another type makes GetInt32 or GetInt16 throw.
        /// </summary>
        protected UlgStanID[] ucitajIDoveIzmenjPS(byte[] pragVerzije, out int linecount)
        {
            UlgStanID[] retVal = null;
            linecount = 0;
            try
            {
                reloadKonfak();
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand oCmd = new SqlCommand())
                    {
                        oCmd.CommandText = "MSW_P_S_GetChanged_PrijemiStanice";
                        oCmd.CommandType = CommandType.StoredProcedure;
                        oCmd.Connection = conn;
                        oCmd.CommandTimeout = Preferences.SQLCommandTimeout;

                        SqlParameter vthreshold = new SqlParameter("vthreshold", pragVerzije);
                        oCmd.Parameters.Add(vthreshold);

                        using (SqlDataReader reader = oCmd.ExecuteReader())
                        {

                            if (reader.HasRows)
                            {
                                List<UlgStanID> parovi = new List<UlgStanID>();
                                while (reader.Read())
                                {
                                    parovi.Add(new UlgStanID() { prID = reader.GetInt32(0), stnID = reader.GetInt16(1) });
                                }
                                retVal = parovi.ToArray();
                                parovi.Clear();
                            }

                            if (reader.NextResult())
                            {
                                reader.Read();
                                linecount = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                            }

                            reader.Close();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception exc)
            {
                retVal = null;
                throw new Exception("Došlo je do greške prilikom izvršavanja procedure '" + "MSW_P_S_GetChanged_PrijemiStanice" + "' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + exc.Message, exc);
            }
            return retVal;
        }

        /// <summary>
        /// One cycle: saves the baseline, refreshes it through updateMaxVersions, and queries each
        /// enabled group's changes against the saved versions. It then raises gotChanges with all
        /// results. A group is flagged when IDs came back or its new count differs from the saved
        /// one, so a group whose row count moved without any returned ID is still reported.
        /// </summary>
        protected override void runPolls()
        {
            changeFlags = CHANGED_ENTITY.none;
            int pcount;
            int phcount;
            int pscount;
            int plcount;
            int stcount;

            pcount = phcount = pscount = plcount = stcount = 0;
            // The next baseline is read before the changed rows, so a row that changes while they
            // are read or handled is reported on the next cycle. It is kept only when OnGotChanges
            // accepts the changes; otherwise this cycle's baseline is put back.
            byte[] pv = Pversion, phv = PHversion, psv = PSversion, plv = PLversion, stv = STversion;
            int? plc = Plinecount, phlc = PHlinecount, pslc = PSlinecount, pllc = PLlinecount, stlc = STlinecount;
            bool prihvaceno = false;

            base.runPolls();
            try
            {
                if (pollPrijemi || pollPrijemiStanice || pollLinijePrijema || pollStanice)
                {
                    reloadKonfak();
                    updateMaxVersions();
                    using (SqlConnection conn = konfak.createConnection())
                    {
                        if (pollPrijemi)
                        {
                            PrIdBr izmenePrijema = ucitajIDoveIzmenjenihPrijema("MSW_P_S_GetChanged_Prijemi", pv, out pcount);
                            // Precedence groups this as (IDs present) || (count differs). With no
                            // saved count, plc is null and pcount != plc is true, so a group
                            // without a baseline is always flagged.
                            if (izmenePrijema != null && izmenePrijema.prIDs.Count > 0 || pcount != plc) changeFlags |= CHANGED_ENTITY.prijemi;

                            PrIdBr izmeneHedera = ucitajIDoveIzmenjenihPrijema("MSW_P_S_GetChanged_PrijemiHederi", phv, out phcount);
                            if (izmeneHedera != null && izmeneHedera.prIDs.Count > 0 || phcount != phlc) changeFlags |= CHANGED_ENTITY.prijemihederi;

                            // Heder changes are merged into the prijemi result. IDs are appended,
                            // so a prID changed in both appears twice, while delivery numbers are
                            // added only if absent. For example, prijemi [5,7] and heder [7,9]
                            // give [5,7,7,9].
                            if (izmenePrijema == null)
                            {
                                izmenePrijema = izmeneHedera;
                            }
                            else
                            {
                                if (izmeneHedera != null)
                                {
                                    izmenePrijema.prIDs.AddRange(izmeneHedera.prIDs);
                                    foreach (string vals in izmeneHedera.BrIspDob)
                                        if (!izmenePrijema.BrIspDob.Contains(vals)) izmenePrijema.BrIspDob.Add(vals);
                                }
                            }
                            // When both loaders return null, prIDs and brojeviIspDob are null, as
                            // the other id lists are when nothing changed.
                            prIDs = izmenePrijema != null ? izmenePrijema.prIDs.ToArray() : null;
                            brojeviIspDob = izmenePrijema != null ? izmenePrijema.BrIspDob.ToArray() : null;
                        }
                        if (pollPrijemiStanice)
                        {
                            prstIDs = ucitajIDoveIzmenjPS(psv, out pscount);
                            // The loaders return null when nothing came back, so a non-null array
                            // alone means at least one changed row.
                            if ( prstIDs != null || pscount != pslc) changeFlags |= CHANGED_ENTITY.prijemistanice;
                        }
                        if (pollLinijePrijema)
                        {
                            praIDs = ucitajIDoveIzmenjenih("MSW_P_S_GetChanged_PrijemiZadaciLinije", plv, out plcount);
                            if (praIDs != null || plcount != pllc) changeFlags |= CHANGED_ENTITY.prijemilinije;
                        }
                        if (pollStanice)
                        {
                            stnIDs = ucitajIDoveIzmenjenih("MSW_P_S_GetChanged_Stanice", stv, out stcount);
                            if (stnIDs != null || stcount != stlc) changeFlags |= CHANGED_ENTITY.stanice;
                        }
                    }
                    // The && skips the event when no group changed, leaving prihvaceno false, so
                    // the baseline only advances when changes were reported and accepted. The
                    // counts in the args are this cycle's, 0 for groups not polled.
                    prihvaceno = changeFlags > 0 &&
                        OnGotChanges(new UlaganjeChangeArgs()
                        {
                            changeFlags = changeFlags, 
                            prIDs = prIDs,
                            praIDs = praIDs, 
                            stnIDs = stnIDs,
                            prstIDs = prstIDs,
                            brojeviIspDob = brojeviIspDob,
                            Plinecount = pcount,
                            PHlinecount = phcount,
                            PLlinecount = plcount,
                            PSlinecount = pscount,
                            STlinecount = stcount
                        });
                }
            }
            catch (Exception exc)
            {
                // Clearing changeFlags means a failed cycle never leaves partial flags visible to
                // readers of the field.
                changeFlags = CHANGED_ENTITY.none;
                throw exc;
            }
            finally
            {
                // Runs on success, failure and rejection alike; only an accepted change set lets
                // the versions and counts from updateMaxVersions stand.
                if (!prihvaceno)
                {
                    Pversion = pv; PHversion = phv; PSversion = psv; PLversion = plv; STversion = stv;
                    Plinecount = plc; PHlinecount = phlc; PSlinecount = pslc; PLlinecount = pllc; STlinecount = stlc;
                }
            }
        }

        /// <summary>
        /// Copies the delegate before the null test, so a handler removed concurrently cannot make
        /// the invocation null. Every subscriber gets the same args object, so ChangesProcessed is
        /// read after all handlers ran and holds whatever the last writer set. With no subscribers
        /// it returns true, which lets the baseline advance.
        /// </summary>
        private bool OnGotChanges(UlaganjeChangeArgs eargs)
        {
            EventHandler<UlaganjeChangeArgs> tmpEvent = gotChanges;
            if (tmpEvent != null)
            {
                tmpEvent(this, eargs);
                return eargs.ChangesProcessed;
            }
            else
                return true;
        }

        public override void Dispose()
        {
            
            base.Dispose();
        }
    }
}

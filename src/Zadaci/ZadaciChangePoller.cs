/*
 * Polls the database for changed orders, order headers, order lines and task lines, and raises
 * gotChanges with the IDs it finds. Each entity kind keeps a rowversion baseline and a row count
 * obtained from a stored procedure. A cycle first reads the new baseline, then asks a per-kind
 * procedure for rows newer than the old baseline, along with the current count. A kind counts as
 * changed when rows come back or when its count differs from the baseline count. The new baseline
 * is kept only if subscribers accept the changes, so a rejected or failed cycle reports the same
 * range again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SolviTec;
using SolviTec.DataFactories;
using SolviTec.ExtensionMethods;
using SolviTec.Popis;


namespace SolviTec.Zadaci {
    public class ZadaciChangePoller : DataChangePoller {

        /// <summary>
        /// Each flag enables one kind of polling; headers are polled together with orders under
        /// pollPorudzbine.
        /// </summary>
        public bool pollPorudzbine { get; set; }
        public bool pollLinijePorudzbina { get; set; }
        public bool pollLinijeZadataka { get; set; }

        public event EventHandler<ZadaciChangeArgs> gotChanges;

        public int[] pIDs { get; set; }
        public int[] hpIDs { get; set; }
        public int[] paIDs { get; set; }
        public int[] zpaIDs { get; set; }
        /// <summary>
        /// Public field set by each runPolls call; it is reset to none at the start of a cycle and
        /// on failure.
        /// </summary>
        public ZadaciChangePoller.CHANGED_ENTITY changeFlags;


        /// <summary>
        /// Baseline rowversions, one per polled table, taken from the last updateMaxVersions call
        /// and held as the byte arrays of SQL timestamp values.
        /// </summary>
        private byte[] Pversion { get; set; }
        private byte[] PHversion { get; set; }
        private byte[] PZversion { get; set; }
        private byte[] PLversion { get; set; }

        /// <summary>
        /// Row counts that go with the baselines. A later count that differs marks the table as
        /// changed even when no changed IDs come back; for example, 120 rows before and 118 now.
        /// </summary>
        private int? Plinecount { get; set; }
        private int? PHlinecount { get; set; }
        private int? PZlinecount { get; set; }
        private int? PLlinecount { get; set; }


        /// <summary>
        /// Connection factory shared by every query of this poller; it is created on first use and
        /// replaced by reloadKonfak.
        /// </summary>
        private MSWSQLConnectionFactory konfak = null;

        public ZadaciChangePoller (bool pollporudzbine, bool polllinijeporudzbina, bool polllinijezadataka, int interval) : base(interval) {

            this.pollLinijePorudzbina = polllinijeporudzbina;
            this.pollPorudzbine = pollporudzbine;
            this.pollLinijeZadataka = polllinijezadataka;
            this.Interval = interval;
        }

        /// <summary>
        /// Creates the factory on first use. After that, once cycle_count exceeds 100, it resets
        /// the counter, disposes the old factory and creates a new one.
        /// </summary>
        private void reloadKonfak () {
            if (konfak == null)
                konfak = new MSWSQLConnectionFactory();
            else {
                if (this.cycle_count > 100) {
                    cycle_count = 0;
                    konfak.Dispose();
                    konfak = new MSWSQLConnectionFactory();
                }
            }
        }

        /// <summary>
        /// The baseline is captured before base.startPolling runs, so the first cycle compares
        /// against the state at start.
        /// </summary>
        public override void startPolling () {

            this.updateMaxVersions();
            base.startPolling();
        }

        /// <summary>
        /// Runs one stored procedure that returns, as output parameters, the maximum rowversion and
        /// the row count of each table. The poll flags are passed in, and only the enabled kinds
        /// are copied into the baseline fields; the others keep their values.
        /// </summary>
        public void updateMaxVersions () {
            try {
                this.reloadKonfak();
                using (SqlConnection cn = konfak.createConnection()) {
                    cn.Open();

                    using (SqlCommand cmd = new SqlCommand()) {

                        cmd.CommandText = "SELVARO_P_S_PorHedLinZad_getMaxV";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Connection = cn;
                        cmd.CommandTimeout = Preferences.SQLCommandTimeout;

                        SqlParameter paramPollPorudzbine = new SqlParameter("pollPorudzbine", this.pollPorudzbine);
                        // The header flag follows the orders flag; there is no separate switch for
                        // headers.
                        SqlParameter paramPollHederi = new SqlParameter("pollHederi", this.pollPorudzbine);
                        SqlParameter paramPollRazmena = new SqlParameter("pollRazmena", this.pollLinijePorudzbina);
                        SqlParameter paramPollZadaci = new SqlParameter("pollZadaciLinije", this.pollLinijeZadataka);

                        SqlParameter versionPorudzbine = new SqlParameter("vPorudzbine", System.Data.SqlDbType.Timestamp);
                        SqlParameter versionHederi = new SqlParameter("vHederi", System.Data.SqlDbType.Timestamp);
                        SqlParameter versionRazmena = new SqlParameter("vRazmena", System.Data.SqlDbType.Timestamp);
                        SqlParameter versionZadaci = new SqlParameter("vZadaciLinije", System.Data.SqlDbType.Timestamp);

                        SqlParameter countPorudzbine = new SqlParameter("lcPorudzbine", System.Data.SqlDbType.Int);
                        SqlParameter countHederi = new SqlParameter("lcHederi", System.Data.SqlDbType.Int);
                        SqlParameter countRazmena = new SqlParameter("lcRazmena", System.Data.SqlDbType.Int);
                        SqlParameter countZadaci = new SqlParameter("lcZadaciLinije", System.Data.SqlDbType.Int);

                        versionPorudzbine.Direction = ParameterDirection.Output;
                        versionHederi.Direction = ParameterDirection.Output;
                        versionRazmena.Direction = ParameterDirection.Output;
                        versionZadaci.Direction = ParameterDirection.Output;

                        countPorudzbine.Direction = ParameterDirection.Output;
                        countHederi.Direction = ParameterDirection.Output;
                        countRazmena.Direction = ParameterDirection.Output;
                        countZadaci.Direction = ParameterDirection.Output;

                        cmd.Parameters.AddRange(new SqlParameter[] { paramPollPorudzbine, paramPollHederi, paramPollRazmena, paramPollZadaci,
                                versionPorudzbine, versionHederi, versionRazmena, versionZadaci,
                                countPorudzbine, countHederi, countRazmena, countZadaci});

                        cmd.ExecuteNonQuery();

                        if (this.pollPorudzbine) {
                            this.PHversion = (byte[])versionHederi.Value;
                            this.Pversion = (byte[])versionPorudzbine.Value;
                            this.PHlinecount = (int)countHederi.Value;
                            this.Plinecount = (int)countPorudzbine.Value;
                        }

                        if (this.pollLinijePorudzbina) {
                            this.PLversion = (byte[])versionRazmena.Value;
                            this.PLlinecount = (int)countRazmena.Value;
                        }

                        if (this.pollLinijeZadataka) {
                            this.PZversion = (byte[])versionZadaci.Value;
                            this.PZlinecount = (int)countZadaci.Value;
                        }

                    }

                    cn.Close();
                }
            } catch (Exception ex) {
                // The failure is rethrown with a wrapping message, and the original is kept as the
                // inner exception.
                throw new Exception("Došlo je do greške prilikom provere max verzija porudžbina. \n\r" + ex.Message, ex);
            }
        }

        protected override void runPolls () {

            // Flags accumulate per kind during the cycle, so a kind that is not polled never
            // appears.
            this.changeFlags = ZadaciChangePoller.CHANGED_ENTITY.none;
            // Counts default to 0 and are overwritten by each polled kind before being passed to
            // subscribers.
            int Plc = 0, PHlc = 0, PLlc = 0, PZlc = 0;
            // The next baseline is read before the changed rows, so a row that changes while they
            // are read or handled is reported on the next cycle. It is kept only when OnGotChanges
            // accepts the changes; otherwise this cycle's baseline is put back.
            byte[] Pv = this.Pversion, PHv = this.PHversion, PLv = this.PLversion, PZv = this.PZversion;
            int? Pbc = this.Plinecount, PHbc = this.PHlinecount, PLbc = this.PLlinecount, PZbc = this.PZlinecount;
            bool prihvaceno = false;

            // Runs before the try block; the baseline has not been changed at that point.
            base.runPolls();

            try {

                if (this.pollLinijePorudzbina || this.pollLinijeZadataka || this.pollPorudzbine) {
                    this.reloadKonfak();
                    // Overwrites the baseline fields with the new maxima, while the old values
                    // stay in the locals used as thresholds below.
                    this.updateMaxVersions();

                    using (SqlConnection cn = konfak.createConnection()) {
                        if (pollPorudzbine) {
                            this.pIDs = ucitajIDoveIzmenjenih("SELVARO_P_S_GetChanged_Porudzbine", Pv, out Plc);
                            this.hpIDs = ucitajIDoveIzmenjenih("SELVARO_P_S_GetChanged_PorudzbineHederi", PHv, out PHlc);

                            // A non-null ID array means the procedure returned rows; a count
                            // mismatch catches removals that leave no changed row behind. For
                            // example, Pbc 120, Plc 118 and a null pIDs still set porudzbine.
                            if (this.pIDs != null || Plc != Pbc)
                                this.changeFlags |= ZadaciChangePoller.CHANGED_ENTITY.porudzbine;

                            if (this.hpIDs != null || PHlc != PHbc)
                                this.changeFlags |= ZadaciChangePoller.CHANGED_ENTITY.hederi;
                        }

                        if (pollLinijePorudzbina) {
                            this.paIDs = ucitajIDoveIzmenjenih("SELVARO_P_S_GetChanged_PorudzbineRazmena", PLv, out PLlc);

                            if (this.paIDs != null || PLlc != PLbc)
                                this.changeFlags |= ZadaciChangePoller.CHANGED_ENTITY.linije;
                        }

                        if (pollLinijeZadataka) {
                            this.zpaIDs = this.ucitajIDoveIzmenjenih("SELVARO_P_S_GetChanged_PorudzbineZadaci", PZv, out PZlc);
                            if (this.zpaIDs != null || PZbc != PZlc)
                                this.changeFlags |= ZadaciChangePoller.CHANGED_ENTITY.zadaci;
                        }
                    }

                    // Casting the flags to byte tests whether any bit is set. With no flags, no
                    // event is raised and prihvaceno stays false, so the earlier baseline is put
                    // back.
                    prihvaceno = (byte)this.changeFlags > 0 &&
                        this.OnGotChanges(new ZadaciChangeArgs() {
                            changeFlags = this.changeFlags,
                            hpIDs = this.hpIDs,
                            paIDs = this.paIDs,
                            pIDs = this.pIDs,
                            zpaIDs = this.zpaIDs,
                            PHlinecount = PHlc,
                            PLlinecount = PLlc,
                            PZlinecount = PZlc,
                            Plinecount = Plc
                        });
                }
            } catch (Exception ex) {
                // The flags are cleared and the exception is rethrown; the finally block then
                // restores the baseline, because prihvaceno is still false.
                this.changeFlags = ZadaciChangePoller.CHANGED_ENTITY.none;
                throw ex;
            } finally {
                if (!prihvaceno) {
                    this.Pversion = Pv; this.PHversion = PHv; this.PLversion = PLv; this.PZversion = PZv;
                    this.Plinecount = Pbc; this.PHlinecount = PHbc; this.PLlinecount = PLbc; this.PZlinecount = PZbc;
                }
            }
        }

        /// <summary>
        /// Calls one per-table procedure with the old rowversion as vthreshold. The first result
        /// set lists changed IDs from column 0; the second holds a single row count, with DBNull
        /// read as 0. Returns null rather than an empty array when the first set has no rows, which
        /// runPolls treats as no changed IDs.
        /// </summary>
        protected int[] ucitajIDoveIzmenjenih (string procedura, byte[] pragVerzije, out int linecount) {
            /*
             * Utvrđuje da li je bilo promena u tabelama u SELVARO modelu. Prosleđuju se podaci o maksimalnim verzijama kako bi se utvrdilo čemu su rezultovale promene.
             */
            int[] retval = null;
            linecount = 0;

            try {
                this.reloadKonfak();

                using (SqlConnection cn = konfak.createConnection()) {
                    cn.Open();

                    using (SqlCommand cmd = new SqlCommand()) {

                        cmd.CommandText = procedura;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Connection = cn;
                        cmd.CommandTimeout = Preferences.SQLCommandTimeout;

                        SqlParameter param = new SqlParameter("vthreshold", pragVerzije);
                        cmd.Parameters.Add(param);

                        using (SqlDataReader mr = cmd.ExecuteReader()) {

                            if (mr.HasRows) {
                                List<int> ids = new List<int>();
                                while (mr.Read())
                                    ids.Add(mr.GetInt32(0));

                                retval = ids.ToArray();
                                ids.Clear();
                            }

                            // linecount stays 0 when the procedure returns no second result set.
                            if (mr.NextResult()) {
                                mr.Read();
                                linecount = mr.IsDBNull(0) ? 0 : mr.GetInt32(0);
                            }

                            mr.Close();
                        }
                    }

                    cn.Close();
                }

            } catch (Exception ex) {
                retval = null;
                throw new Exception("Došlo je do greške prilikom izvršavanja procedure '" + procedura + "' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + ex.Message, ex);
            }

            return retval;
        }

        /// <summary>
        /// Raises gotChanges synchronously and returns the args' ChangesProcessed; a handler can
        /// set it to false to keep the old baseline. With no subscribers, the changes count as
        /// accepted.
        /// </summary>
        private bool OnGotChanges (ZadaciChangeArgs eargs) {
            var f = this.gotChanges;

            if (f != null) {
                f(this, eargs);

                return eargs.ChangesProcessed;

            } else
                return true;    // tj. nikoga ne zanima obaveštavanje
        }

        public override void Dispose () {
            base.Dispose();
        }

        /// <summary>
        /// Bit flags combined with |, stored as a byte so runPolls can test for any change with a
        /// single numeric comparison.
        /// </summary>
        [Flags]
        public enum CHANGED_ENTITY : byte { none = 0, porudzbine = 1, hederi = 2, linije = 4, zadaci = 8 }
    }
}

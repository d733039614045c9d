/*
 * Wraps an Entity Framework context and the currently selected investment aggregate, whose items
 * each carry a supplier receipt (pridob), a receipt (prijem) and a header (heder). Methods reload
 * those tracked entities before changing them, so each save starts from the database's current
 * values. The current aggregate, set through trenutnoUlaganje, drives every query. Its header
 * prIDs filter the overview views, and its PriDobID selects which headers are linked to or
 * unlinked from a station. After such a change, reloadStanice rebuilds the aggregate's station
 * list in place, so bound controls keep the same list instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Entity;
using SolviTec;
using SolviTec.CommentExtensions;
using SolviTec.ExtensionMethods;
using SolviTec.DataFactories;
using SolviTec.Popis;
using System.ComponentModel;

namespace SolviTec.Ulaganje {
    public partial class AktivnaUlaganja :IDisposable, INotifyPropertyChanged {

        /// <summary>
        /// Replaced by cleanupData whenever the list is rebuilt. Entities are reloaded before edits
        /// so values changed by others are not overwritten.
        /// </summary>
        private MSWEntities model;
        /// <summary>
        /// Created once in the constructor and exposed directly; Dispose clears it and sets it to
        /// null.
        /// </summary>
        private BindingList<UlaganjeAgregat> listaUlaganja;
        private UlaganjeAgregat _trenutnoUlaganje;

        /// <summary>
        /// Set by the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool disposing;

        public event PropertyChangedEventHandler PropertyChanged;

        public BindingList<UlaganjeAgregat> ListaUlaganja {
            get {
                return this.listaUlaganja;
            }
        }

        public AktivnaUlaganja () {
            this.listaUlaganja = new BindingList<UlaganjeAgregat>();
            this.model = ModelFactory.getMSWModel();
        }

        public void osveziListuUlaganja () {

            this.pribaviListuUlaganja();
        }

        /// <summary>
        /// The setter does no checks and raises no change notification. The query and station
        /// methods below read this field and do nothing or return null while it is null.
        /// </summary>
        public UlaganjeAgregat trenutnoUlaganje {
            get {
                return this._trenutnoUlaganje;
            }

            set {
                this._trenutnoUlaganje = value;
            }
        }

        /// <summary>
        /// Marks every receipt of the given aggregate as Potvrđen in a single SaveChanges. Each
        /// item's pridob, prijem and heder are reloaded first, so the status is written over the
        /// current database row rather than stale tracked values. With a null model or argument
        /// nothing happens. A failure is rethrown with the original and inner messages appended to
        /// the text.
        /// </summary>
        public void zakljuciUlaganje (UlaganjeAgregat selulaganje) {
            try {
                if (this.model != null && selulaganje != null) {

                    try {
                        foreach (var item in selulaganje) {
                            model.Entry(item.pridob).Reload();
                            model.Entry(item.prijem).Reload();
                            model.Entry(item.heder).Reload();

                            item.prijem.zstID = (byte)StatusiEnum.ESTATZAD.Potvrđen;
                        }

                        model.SaveChanges();

                    } catch (Exception exi) {
                        throw new Exception("Pojavio se problem prilikom zaključivanja ulaganja." + exi.Message + (exi.InnerException != null ? "\n\r" + exi.InnerException.Message : ""));
                    }
                }
            } catch (Exception ex) {
                throw ex;
            }
        }

        public List<SELVARO_VW_Ulaganja_DML> prelgedKompletDML () {
            /*
             * Vraća određeni pregled - pregled kompleta na prelazu
             */


            List<SELVARO_VW_Ulaganja_DML> retval = null;
            try {
                if (this._trenutnoUlaganje != null && this.model != null) {

                    // Takes the distinct header IDs of the current aggregate; for example, items
                    // with prID 5, 5 and 7 give [5, 7]. Contains on this array becomes an IN
                    // filter in the database query.
                    int[] prIDs = this._trenutnoUlaganje.Select(i => i.heder.prID).Distinct().ToArray();
                    var o = this.model.SELVARO_VW_Ulaganja_DML.Where(itm => prIDs.Contains(itm.prID));

                    // Any and ToList each run the query, so an empty result yields null rather
                    // than an empty list.
                    if (o.Any()) {
                        retval = o.ToList();
                    }
                }
            } catch (Exception ex) {
                throw ex;
            }
            return retval;
        }

        public List<SELVARO_VW_Ulaganja> prelgedUlaganja () {
            /*
             * Vraća određeni pregled - generalni pregled ulaganja
             */


            List<SELVARO_VW_Ulaganja> retval = null;
            try {
                if (this._trenutnoUlaganje != null && this.model != null) {

                    // Uses the same prID filter as prelgedKompletDML, against the general overview
                    // view; null is returned when nothing matches.
                    int[] prIDs = this._trenutnoUlaganje.Select(i => i.heder.prID).Distinct().ToArray();
                    IQueryable<SELVARO_VW_Ulaganja> o = this.model.SELVARO_VW_Ulaganja.Where(itm => prIDs.Contains(itm.prID));

                    if (o.Any()) {
                        retval = o.ToList();
                    }
                }
            } catch (Exception ex) {
                throw ex;
            }
            return retval;
        }

        public BindingList<UlaganjeLinija> pribaviListuLinijaZaStanice () {
            /*
             * Pribavlja listu linija za stanice svakog od prijema u kompletu na prelazu. Bindinglistu stanica u kompletu treba zatim obogatiti podacima iz vraćene liste u događaju ItemChanged - u slučaju da je selektovana stanica u bl-Stanice aktivna, treba popuniti i bindinglistu linija za stanice.
             * 
             * Vraća bindinglistu linija za stanice koja je potrebno obogatiti podacima iz vraćene liste.
             */

            return pribaviListuLinijaZaStanicu(null);
        }

        public BindingList<SolviTec.Popis.StaniceAgregat> pribaviStanice () {
            /*
             * Učitava u odgovarajući BindingList sve stanice u aktivnom ulaganju, bilo da je njihov pregled urađen bilo da čeka na pregled
             */

            if (this._trenutnoUlaganje != null) {
                // Rebuilds the list first, so the returned instance reflects the database at call
                // time; after it is first created, the same BindingList object is returned on each
                // call.
                this.reloadStanice();

                return this._trenutnoUlaganje.stanice;
            }

            return null;
        }

        public void reloadStanice () {

            /*
             * Služi za obnovu liste stanica
             * Povremeno se obavlja refresh BindingListi sa stanicama
             */

            if (this._trenutnoUlaganje != null && this.model != null) {

                // Prijemima bez statusa postavljamo početni status, normalno su ovo novi prijemi
                if (this._trenutnoUlaganje.zstID == null) {
                    // A null status on the aggregate is read as a new investment: each receipt
                    // gets Nov and is saved before the station query runs.
                    foreach (var x in this._trenutnoUlaganje)
                        x.prijem.zstID = (byte)StatusiEnum.ESTATZAD.Nov;

                    this.model.SaveChanges();
                }

                // Only stations of type prelaz are included, one entry per stnID. dodeljena means
                // the station already has a receipt of the current supplier receipt. dokumenata
                // counts the distinct supplier receipts linked to it. The entries are sorted by name
                // after the grouping, which would drop an earlier sort.
                var stanice = this.model.SELVARO_VW_Stanice_Prijemi.Where(stn=> stn.sttpID==(short)SifarnikTipStanice.prelaz).GroupBy(stn => stn.stnID)
                    .Select (grp=>
                        new StaniceAgregat() {
                            stnID = grp.FirstOrDefault().stnID,
                            nazivStanice = grp.FirstOrDefault().nazivStanice,
                            dodeljena = grp.Where(i => i.prID != null && i.priDobID==this._trenutnoUlaganje.PriDobID).Any(),
                            dokumenata = grp.Where(i => i.prID != null).Select(i => i.priDobID).Distinct().Count()                           
                        }
                    ).OrderBy(sa => sa.nazivStanice);

                // The existing BindingList is cleared and refilled rather than replaced, so
                // controls bound to it stay attached and receive the reset and add notifications.
                if (this._trenutnoUlaganje.stanice == null)
                    this._trenutnoUlaganje.stanice = new BindingList<StaniceAgregat>();
                else
                    this._trenutnoUlaganje.stanice.Clear();

                // The grouped query runs against the database here, when it is enumerated.
                foreach (var item in stanice) {
                    this._trenutnoUlaganje.stanice.Add(item);
                }
            }
        }

        /// <summary>
        /// Links the station (novoStanje true) or unlinks it (false) for every header of the
        /// current supplier receipt. It then rebuilds the station list so that dodeljena and
        /// dokumenata show the change. Tracked entities are reloaded first so the save does not
        /// overwrite newer values.
        /// </summary>
        public void actDeactStanicu (bool novoStanje, StaniceAgregat sta) {

            if (sta != null && this.model != null && this._trenutnoUlaganje != null) {

                try {

                    foreach (var itm in this._trenutnoUlaganje) {
                        if (itm.pridob != null)
                            model.Entry(itm.pridob).Reload();

                        if (itm.heder != null)
                            model.Entry(itm.heder).Reload();

                        if (itm.prijem != null)
                            model.Entry(itm.prijem).Reload();
                    }

                    // Unlink: every PrijemiStanice row joining this station to any header with the
                    // current PriDobID is removed in one save.
                    if (!novoStanje) {
                        var vss =
                            from prst in this.model.PrijemiStanice
                            join pr in model.PrijemiHederi
                            on prst.prID equals pr.prID

                            where
                            prst.stnID == sta.stnID &&
                            pr.priDobID == this._trenutnoUlaganje.PriDobID

                            select prst;

                        foreach (var vs in vss)
                            this.model.PrijemiStanice.Remove(vs);

                        this.model.SaveChanges();

                    } else {
                        // Link: each header of the current PriDobID is paired with its
                        // PrijemiSignalling rows, and one PrijemiStanice row is added per pair, so
                        // a header with two signalling rows gets two links.
                        var vss =
                            from pr in this.model.PrijemiHederi
                            join ps in this.model.PrijemiSignalling
                            on pr.prID equals ps.prID

                            where
                            pr.priDobID == this._trenutnoUlaganje.PriDobID

                            select new { pr, ps };

                        foreach (var vs in vss) {
                            // Only unset or Nov statuses move to ZaObradu; any other status is
                            // left as it is.
                            if (vs.ps.zstID == null || vs.ps.zstID == (byte)StatusiEnum.ESTATZAD.Nov)
                                vs.ps.zstID = (byte)StatusiEnum.ESTATZAD.ZaObradu;

                            this.model.PrijemiStanice.Add(new PrijemiStanice() { prID = vs.ps.prID, stnID = (short)sta.stnID, vreme = DateTime.Now });
                        }

                        this.model.SaveChanges();
                    }

                    this.reloadStanice();

                } catch (Exception ex) {
                    // The original exception is kept as the inner exception.
                    throw new Exception("Došlo je do problema prilikom aktivacije/deaktivacije stanice. \n\r" + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Drops the old context together with every entity it tracks and opens a fresh one, so
        /// later queries see no cached state.
        /// </summary>
        private void cleanupData () {
            if (this.model != null) {

                this.model.Dispose();
                this.model = null;
            }

            this.model = ModelFactory.getMSWModel();
        }

        protected void OnPropertyChanged (string name) {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose () {

            // Clearing the list raises a reset to bound controls before the reference is dropped;
            // the context is disposed last.
            if (!this.disposing) {
                this.disposing = true;

                if (this.listaUlaganja != null) {
                    this.listaUlaganja.Clear();
                    this.listaUlaganja = null;
                }

                if (this.model != null) {
                    this.model.Dispose();
                    this.model = null;
                }
            }
        }
    }
}

/*
 * Keeps the order currently being worked on, the warehouse slots built around it and a bindable
 * list of order aggregates, all on one Entity Framework context. An order is loaded first, and the
 * slots are refreshed against it. Its requested lines are then split into task lines across
 * stations, slot by slot, and the result is saved. Finally the tasks are released for processing.
 * Slots call back into this object through delegates for the order's lines, the address prefixes
 * of all slots and the loaded stations. The sync methods reload entities changed elsewhere by id,
 * and keep the aggregate list current by adding, removing or recalculating entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using SolviTec.DataFactories;
using System.Data;
using System.Data.Entity;

namespace SolviTec.Zadaci
{
    /// <summary>
    /// Sadrzi kolekciju aktivnih porudzbina. 
    /// </summary>
    public partial class AktivniZadaci : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Created by the constructor through the factory and shared by every query, reload and
        /// save below, so all entities handled here are tracked by this one context.
        /// </summary>
        private MSWEntities model = null;
        /// <summary>
        /// Keyed by the slot's Naziv; a second slot with an already used name is never stored.
        /// </summary>
        private Dictionary<String, MSlot> _slotovi = null; //u gui-ju se prave kolekcije objekata koji su povezani sa slotovima
        /// <summary>
        /// Replaced on each ucitajPorudzbinu call; it stays null until the first call, or when
        /// there is no context.
        /// </summary>
        public List<Stanice> _svestanice = null; //za sad se ucitavaju sve stanice tipa ostalipoluproizvodi, service itd
        /// <summary>
        /// Set by ucitajPorudzbinu to the instance tracked by this context; the distribution
        /// methods do nothing while it is null, and dodeliNaIzvrsenje throws.
        /// </summary>
        public PorudzbineSignalling currentP = null; //trenutna porudzbina
        /// <summary>
        /// Aggregate rows kept current by the sync methods; entries are added, removed, or updated
        /// in place by tryRecalcAgregate.
        /// </summary>
        private BindingList<PorudzbineZadaciAgregat> currentList = new BindingList<PorudzbineZadaciAgregat>(); 
        /// <summary>
        /// Set on the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool disposing = false;

        /// <summary>
        /// Leaves currentP null, so the slots and distribution have nothing to work on until
        /// ucitajPorudzbinu is called.
        /// </summary>
        public AktivniZadaci()
            : base()
        {
            model = ModelFactory.getMSWModel();
            _slotovi = new Dictionary<String, MSlot>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Reloads the current order and returns null if there is none or it has no lines with a
        /// positive requested quantity. It returns 0 if such lines exist but none has a task line.
        /// Otherwise it returns the highest task status among them; for example, statuses 1 and 3
        /// give 3.
        /// </summary>
        public int? dobaviMaxStatus()
        {
            int? maxstatus = null;
            if (this.currentP != null)
            {
                model.Entry(currentP).Reload();

                List<PorudzbineRazmena> ls = this.currentP.PorudzbineRazmena.Where(i => i.trazeno > 0).ToList();
                if (ls != null && ls.Count > 0)
                {
                    List<PorudzbineRazmena> lls = ls.Where(i => i.PorudzbineZadaciLinije != null).ToList();
                    if (lls != null && lls.Count > 0)
                        maxstatus = lls.Max(i => i.PorudzbineZadaciLinije.zstID);
                    else
                        maxstatus = 0;
                }
            }
            return maxstatus;
        }
        /// <summary>
        /// The new slot gets three delegates pointing back at this object, so its lookups always
        /// read the current order, all registered prefixes and the loaded stations. If the name is
        /// already taken, the new slot is still returned but not registered, and GetSlot keeps
        /// returning the earlier one.
        /// </summary>
        public MSlot AddSlot(String naziv, String prefiksadrese, MSlot.MSLOTTIP tip, MSlot.MPODELA alokacija, decimal? granicnatezina)
        {
            MSlot g = new MSlot(naziv, prefiksadrese, tip, alokacija, granicnatezina);
            g.lookupSveLinije = new MSlot.lookupSveLinijeDelg(lookupLinijeZaSlot);
            g.lookupSvePrefikse = new MSlot.lookupSvePrefikseDELG(lookupPrefikseZaSlot);
            g.lookupSveStanice = new MSlot.lookupSveStaniceDELG(sveStaniceZaSlot);
            if (!this._slotovi.ContainsKey(g.Naziv))
                this._slotovi.Add(g.Naziv, g);
            return g;
        }
        /// <summary>
        /// Same wiring and duplicate-name rule as the overload above, with a description passed to
        /// the slot as well.
        /// </summary>
        public MSlot AddSlot(String naziv, String opis, string prefiksadrese, MSlot.MSLOTTIP tip, MSlot.MPODELA alokacija, decimal? granicnatezina)
        {
            MSlot g = new MSlot(naziv, opis, prefiksadrese, tip, alokacija, granicnatezina);
            g.lookupSveLinije = new MSlot.lookupSveLinijeDelg(lookupLinijeZaSlot);
            g.lookupSvePrefikse = new MSlot.lookupSvePrefikseDELG(lookupPrefikseZaSlot);
            g.lookupSveStanice = new MSlot.lookupSveStaniceDELG(sveStaniceZaSlot);
            if (!this._slotovi.ContainsKey(g.Naziv))
                this._slotovi.Add(g.Naziv, g);
            return g;
        }
        /// <summary>
        /// Matches only by name, so a different slot object with the same name is removed as well;
        /// an unknown name is ignored.
        /// </summary>
        public void RemoveSlot(MSlot slot)
        {
            if (this._slotovi.ContainsKey(slot.Naziv))
                this._slotovi.Remove(slot.Naziv);
        }
        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public MSlot GetSlot(String slotname)
        {
            MSlot mslt = null;
            if (_slotovi.ContainsKey(slotname))
                mslt = this._slotovi[slotname];
            return mslt;
        }
        /// <summary>
        /// Vraca array slotova u skladu sa navedenim filterima
        /// </summary>
        /// <param name="tip">Ukoliko se prosledi vrednost MSlot.MSLOTTIP.none onda se tip slota ne filrira</param>
        /// <param name="alokacija">Ukoliko se prosledi MSlot.MPODELA.none onda se alokacija ne filtrira</param>
        /// <returns>MSlot[]</returns>
        public MSlot[] GetSlots(MSlot.MSLOTTIP tip, MSlot.MPODELA alokacija)
        {
            return GetSlots(tip, alokacija, false);
        }
        /// <summary>
        /// Filters are applied in sequence on the registered slots, and samoPuni keeps only slots
        /// with at least one article. The result is null, not an empty array, when no slots are
        /// registered, but it may be empty when filters exclude every slot.
        /// </summary>
        public MSlot[] GetSlots(MSlot.MSLOTTIP tip, MSlot.MPODELA alokacija, bool samoPuni)
        {
            MSlot[] ar = null;
            if (this._slotovi != null && this._slotovi.Count > 0)
            {
                IEnumerable<MSlot> list = this._slotovi.Values;
                if (tip != MSlot.MSLOTTIP.none)
                    list = list.Where(i => i.Tip == tip);
                if (alokacija != MSlot.MPODELA.none)
                    list = list.Where(i => i.Alokacija == alokacija);
                if (samoPuni)
                    list = list.Where(i => i.Artikala > 0);
                ar = list.ToArray();
            }
            return ar;
        }

        public void ClearSlots()
        {
            this._slotovi.Clear();
        }

        /// <summary>
        /// Stations are loaded first, so slots that ask for stations during Refresh get the fresh
        /// list. The passed order is reloaded and then fetched again by pID, so currentP is the
        /// instance from this context. With a null argument the previous currentP is kept, but all
        /// slots are still refreshed.
        /// </summary>
        public void ucitajPorudzbinu(PorudzbineSignalling porudzbina)
        {
            loadStanice();
            if (porudzbina != null)
            {
                model.Entry(porudzbina).Reload();
                currentP = model.PorudzbineSignalling.Where(i => i.pID == porudzbina.pID).FirstOrDefault();
            }
            foreach (MSlot m in _slotovi.Values)
                m.Refresh();
        }

        /// <summary>
        /// Needs a loaded order. It writes the given status into every existing task line of that
        /// order, in all slots, and saves at once.
        /// </summary>
        public void resetujStanjaZadataka(byte novoStanje)
        {
            foreach (PorudzbineRazmena el in this.currentP.PorudzbineRazmena.Where(i => i.PorudzbineZadaciLinije != null))
                el.PorudzbineZadaciLinije.zstID = novoStanje;
            this.model.SaveChanges();
        }

        /// <summary>
        /// Keeps every station entry of the slot except the one passed. An entry with a station is
        /// kept when the passed one has no station or a different stnID. The entry without a
        /// station is kept only when a real station is passed. The slot alone is then redistributed
        /// over the remaining entries; for example, removing station 5 from entries {5, 7, none}
        /// redistributes over {7, none}.
        /// </summary>
        public void ukloniZadatke(MSlot slot, Porudzbine.ZadaciStanice stanica)
        {
            if (slot != null)
            {
                List<Porudzbine.ZadaciStanice> stan = new List<Porudzbine.ZadaciStanice>();
                List<MSlot> sl = new List<MSlot>();

                foreach (Porudzbine.ZadaciStanice item in slot.zadaciStanice)
                {
                    if (item.stanica != null)
                    {
                        if (stanica.stanica == null || stanica.stanica.stnID != item.stanica.stnID)
                            stan.Add(item);
                    }
                    else
                    {
                        if (stanica.stanica != null)
                            stan.Add(item);
                    }
                    
                }
                sl.Add(slot);
                procesuirajRaspodelu(sl, stan);
            }
        }

        /// <summary>
        /// Runs the distribution over every registered slot, but only when an order is loaded and
        /// at least one station entry is given.
        /// </summary>
        public void procesuirajRaspodelu(List<Porudzbine.ZadaciStanice> stanice)
        {
            if (this.currentP != null && stanice != null && stanice.Count > 0)
            {
                if (_slotovi.Count > 0)
                {
                    procesuirajRaspodelu(_slotovi.Values.ToList(), stanice);
                }
            }
        }

        /// <summary>
        /// Only warehouse-type slots are processed. Each slot's old task lines are deleted and
        /// saved before new ones are built, so a failure later in the same slot leaves it with no
        /// tasks. When the station list is empty, or the slot has no lines or no picks, the slot
        /// simply ends up cleared. Every slot in the list is refreshed at the end.
        /// </summary>
        public void procesuirajRaspodelu(List<MSlot> slots, List<Porudzbine.ZadaciStanice> stanice)
        {
            if (this.currentP != null && slots != null && stanice != null)
            {
                /*
                 * postupak:
                 * za svaki slot:
                 *  ukloni sve vec postojece linije zadataka
                 *  formiraj listu linija koje treba dodeliti
                 *  ponovo dodeli linije zadataka
                 */

                List<Porudzbine.ZadaciStanice> odabranestanice = null;
                decimal ukupnapikova = 0;
                decimal temppikova = 0;
                int preporuceno = 0;
                // Overwritten per slot with the number of fresh station entries before it is used.
                int jos = stanice.Count;

                foreach (MSlot slt in slots)
                {
                    //pokusaj i proveri da li je na tom slotu da li je bilo ranije alokacije
                    if (slt.Tip == MSlot.MSLOTTIP.magacin)
                    {
                        List<PorudzbineZadaciLinije> vz = slt.Zadaci;
                        if (vz != null)
                        {
                            try
                            {
                                // Change detection is off while entities are removed, and turned
                                // back on before SaveChanges, so the save still detects the
                                // pending deletions.
                                this.model.Configuration.AutoDetectChangesEnabled = false;
                                this.model.Configuration.ValidateOnSaveEnabled = false;
                                foreach (PorudzbineZadaciLinije pzls in vz)
                                {
                                    this.model.PorudzbineZadaciLinije.Remove(pzls);
                                }
                                this.model.Configuration.AutoDetectChangesEnabled = true;
                                this.model.Configuration.ValidateOnSaveEnabled = true;
                                this.model.SaveChanges();
                            }
                            catch (Exception)
                            {
                                this.model.Configuration.AutoDetectChangesEnabled = true;
                                this.model.Configuration.ValidateOnSaveEnabled = true;
                                // The refused changes are dropped, so no later save writes them,
                                // and the caller learns that the distribution failed.
                                foreach (var e in this.model.ChangeTracker.Entries<PorudzbineZadaciLinije>().Where(e => e.State != EntityState.Unchanged).ToList())
                                    if (e.State == EntityState.Added) e.State = EntityState.Detached; else e.Reload();
                                // Rethrowing stops the loop, so slots after the failing one are
                                // neither cleared nor redistributed, and none are refreshed.
                                throw;
                            }
                        }
                        List<PorudzbineRazmena> ls = slt.formirajListu();
                        if (ls != null && ls.Count > 0)
                        {
                            if (stanice.Count > 0)
                            {
                                try
                                {
                                    // Fresh copies with zero counters are made for each slot, so
                                    // pick totals from one slot never carry over to the next, and
                                    // the caller's entries are not changed.
                                    odabranestanice = new List<Porudzbine.ZadaciStanice>();
                                    this.model.Configuration.AutoDetectChangesEnabled = false;
                                    this.model.Configuration.ValidateOnSaveEnabled = false;
                                    foreach (Porudzbine.ZadaciStanice zss in stanice)
                                    {
                                        odabranestanice.Add(new Porudzbine.ZadaciStanice()
                                        {
                                            stanica = zss.stanica,
                                            pikova = 0,
                                            artikala = 0,
                                            netoMasa = 0
                                        }
                                            );
                                    }
                                    jos = odabranestanice.Count;
                                    // The target is the slot's own pick total, not the sum
                                    // recomputed from the lines, so the running remainder can
                                    // differ from what the lines add up to.
                                    ukupnapikova = slt.Pikova != null ? ((decimal)slt.Pikova) : 0;
                                    if (ukupnapikova > 0)
                                    {
                                        // Lines go in order to the first remaining station until
                                        // its pick count reaches the recommended share. That
                                        // station is then dropped, and the share is recomputed
                                        // from the picks still left. Example: 10 picks over 3
                                        // stations gives a share of ceil(10/3) = 4. A line with 12
                                        // requested at factor 4 adds 3 picks (7 left). The next
                                        // line, 5 at factor 2, adds ceil(2.5) = 3, giving 6 ≥ 4,
                                        // so the station is dropped and the share becomes
                                        // ceil(4/2) = 2.
                                        IEnumerator<PorudzbineRazmena> eprZ = ls.GetEnumerator();
                                        preporuceno = (int)Math.Ceiling(ukupnapikova / jos);
                                        while (eprZ.MoveNext())
                                        {
                                            PorudzbineRazmena pr = eprZ.Current;
                                            PorudzbineZadaciLinije pz = new PorudzbineZadaciLinije()
                                            {
                                                paID = pr.paID,
                                                pikirano = 0,
                                                stnID = (odabranestanice[0].stanica == null ? ((short?)(null)) : odabranestanice[0].stanica.stnID),
                                                tlpromenjena = null,
                                                tlzapoceta = DateTime.Now,
                                                zstID = (byte)StatusiEnum.ESTATZAD.Nov
                                            };
                                            this.model.PorudzbineZadaciLinije.Add(pz);

                                            // Picks are the requested quantity divided by the
                                            // article's per-pick factor, rounded up, so a partial
                                            // pick counts as a whole one.
                                            temppikova = Math.Ceiling(pr.trazeno / (decimal)pr.Artikli.faktorp);
                                            ukupnapikova -= temppikova;
                                            odabranestanice[0].pikova = (odabranestanice[0].pikova == null ? 0 : (decimal)odabranestanice[0].pikova) + (int)temppikova;
                                            // The station is dropped only after the line is
                                            // assigned to it, so it can go past its share. While
                                            // one station remains it is never dropped and takes
                                            // every remaining line.
                                            if ((odabranestanice[0].pikova >= preporuceno) && jos > 1)
                                            {
                                                odabranestanice.RemoveAt(0);
                                                jos--;
                                                preporuceno = (int)Math.Ceiling(ukupnapikova / jos);
                                            }
                                        }

                                    }

                                    this.model.Configuration.AutoDetectChangesEnabled = true;
                                    this.model.Configuration.ValidateOnSaveEnabled = true;
                                    // New task lines are written only here, once per slot, after
                                    // the whole slot has been assigned.
                                    this.model.SaveChanges();
                                }
                                catch (Exception)
                                {
                                    this.model.Configuration.AutoDetectChangesEnabled = true;
                                    this.model.Configuration.ValidateOnSaveEnabled = true;
                                    // Added task lines are detached and changed ones reloaded, so
                                    // this context holds no pending task-line changes before the
                                    // exception reaches the caller.
                                    foreach (var e in this.model.ChangeTracker.Entries<PorudzbineZadaciLinije>().Where(e => e.State != EntityState.Unchanged).ToList())
                                        if (e.State == EntityState.Added) e.State = EntityState.Detached; else e.Reload();
                                    throw;
                                }
                            }
                        }
                    }
                }
                foreach (MSlot li in slots)
                    li.Refresh();
            }
        }

        /// <summary>
        /// Deletes every task line of the current order across all slots in one save, then
        /// refreshes every registered slot; with no order loaded it does nothing.
        /// </summary>
        public void ukloniSveZadatke()
        {
            if (this.currentP != null)
            {
                this.model.Configuration.AutoDetectChangesEnabled = false;
                this.model.Configuration.ValidateOnSaveEnabled = false;
                // The filtered lines are copied to a list first, so the removals do not alter the
                // sequence being enumerated.
                foreach (PorudzbineRazmena pr in this.currentP.PorudzbineRazmena.Where(i => i.PorudzbineZadaciLinije != null).ToList())
                {
                    this.model.PorudzbineZadaciLinije.Remove(pr.PorudzbineZadaciLinije);
                }
                this.model.Configuration.AutoDetectChangesEnabled = true;
                this.model.Configuration.ValidateOnSaveEnabled = true;
                this.model.SaveChanges();
                foreach (MSlot mm in _slotovi.Values)
                    mm.Refresh();
            }
        }

        /// <summary>
        /// Builds the aggregates for one order from its exchange lines. It returns the first one,
        /// or null if the order has no lines, and wraps any failure in an exception that keeps the
        /// original as the inner exception.
        /// </summary>
        public PorudzbineZadaciAgregat pribaviPorudzbinu(Int32 pID)
        {
            PorudzbineZadaciAgregat result = null;
             
            try
            {
                var upit = agregatiPorudzbina(model.PorudzbineRazmena.Where(pr => pr.pID == pID));

                if (upit.Any())
                {
                    result = upit.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Došlo je do greške prilikom pribavljanja liste aktivnih porudzbina.", ex);
            }
            return result;
        }

        /// <summary>
        /// All three checks run before anything is written. Any line with a requested quantity but
        /// no task stops the release, and so does any task already past the ZaObradu status. Tasks
        /// already at ZaObradu pass, so repeating the call just rewrites the same status.
        /// </summary>
        public void dodeliNaIzvrsenje()
        {
            if (this.currentP != null)
            {
                if (this.currentP.PorudzbineRazmena.Any(i => i.PorudzbineZadaciLinije == null && i.trazeno > 0))
                    throw new Exception("Nisu raspodeljene sve linije.");
                if (this.currentP.PorudzbineRazmena.Any(i => i.PorudzbineZadaciLinije != null && i.PorudzbineZadaciLinije.zstID > (byte)StatusiEnum.ESTATZAD.ZaObradu))
                    throw new Exception("Neke ili sve linije porudžbine su već na izvršenju.");
                List<PorudzbineRazmena> pra = this.currentP.PorudzbineRazmena.Where(i => i.PorudzbineZadaciLinije != null).ToList();
                foreach (PorudzbineRazmena rs in pra)
                    rs.PorudzbineZadaciLinije.zstID = (byte)StatusiEnum.ESTATZAD.ZaObradu;
                this.model.SaveChanges();
            }
            else throw new Exception("Nije odabrana aktivna porudžbina.");
        }

        /// <summary>
        /// Needs a loaded order. View rows are read once, ordered by shelf address, and then filled
        /// in memory with slot data for tasks found in warehouse-type slots. Rows with no match in
        /// such a slot keep the view's own values.
        /// </summary>
        public List<MSW_VW_ZadaciKomplet> pregledKomplet(bool samoRucno)
        {
            List<PorudzbineZadaciLinije> ls = new List<PorudzbineZadaciLinije>();
            List<MSW_VW_ZadaciKomplet> mzz = null;
            var zadpor = model.MSW_VW_ZadaciKomplet.Where(zk => zk.pID == currentP.pID);
            if (samoRucno)
                zadpor = zadpor.Where(i => i.stnID == null);
            mzz = zadpor.OrderBy(i => i.adrpolice).ToList(); 
 
            foreach (MSlot slot in this._slotovi.Values)
            {
                if (slot.Tip == MSlot.MSLOTTIP.magacin)
                {
                    // The join runs in memory between the slot's task lines and the already loaded
                    // rows. The selected rows are the same instances as in mzz, so setting their
                    // fields below changes the returned list.
                    var zkgr = (from zl in slot.Zadaci join zk in mzz on zl.paID equals zk.paID
                        orderby zk.adrpolice
                        select new { zkt = zk, sl = zl }).Select(e => new {rzp=e.zkt, sl = e.sl});
                    foreach (var item in zkgr)
                    {
                        item.rzp.slot = slot.Opis;
                        item.rzp.prefiksAdrese = slot.PrefiksAdrese;
                        item.rzp.granicnaTezina = slot.GranicnaTezina;
                        // Total mass is requested quantity times net mass per unit. Picks use the
                        // same rounding up as the distribution: 7 requested at factor 3 gives
                        // ceil(2.33) = 3.
                        item.rzp.ukMasa = item.rzp.trazeno * item.rzp.netoMasa;
                        item.rzp.pikova = (int)Math.Ceiling(item.rzp.trazeno/item.rzp.faktorp.Value);
                    }
                }
            }
            return mzz;
        }

        /// <summary>
        /// Delegate target for every slot; it returns null while no order is loaded, otherwise only
        /// the lines with a positive requested quantity.
        /// </summary>
        private List<PorudzbineRazmena> lookupLinijeZaSlot()
        {
            List<PorudzbineRazmena> ls = null;
            if(this.currentP != null)
                ls = this.currentP.PorudzbineRazmena.Where(pr => pr.trazeno > 0).ToList();
            return ls;
        }

        /// <summary>
        /// Gathers the prefixes of all registered slots, not just the calling one, and returns null
        /// instead of an empty array when none is set.
        /// </summary>
        private String[] lookupPrefikseZaSlot()
        {
            List<string> ls = new List<string>();
            foreach (MSlot slot in this._slotovi.Values)
            {
                if (slot.PrefiksAdrese != null)
                {
                    ls.Add(slot.PrefiksAdrese);
                }
            }
            if (ls.Count <= 0)
                return null;
            else
                return ls.ToArray();
        }

        /// <summary>
        /// Returns the shared list itself, so every slot sees the same instance, and null before
        /// the first ucitajPorudzbinu.
        /// </summary>
        private List<Stanice> sveStaniceZaSlot()
        {
            return this._svestanice;
        }

        private void loadStanice()
        {
            List<Stanice> ls = null;
            if (this.model != null)
            {
                // Only stations with sttpID equal to 2 are read, sorted by name.
                ls = this.model.Stanice.Where(st => st.sttpID == 2).OrderBy(st => st.nazivStanice).ToList();
            }
            this._svestanice = ls;
        }

        /// <summary>
        /// Replaces the context with a new one, so every entity tracked so far, currentP included,
        /// belongs to a disposed context afterwards.
        /// </summary>
        private void cleanupData()
        {
            if (model != null)
            {
                model.Dispose();
                model = null;
            }

            model = ModelFactory.getMSWModel();
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Clears the aggregate list, disposes the context and every registered slot, and drops the
        /// references. After this the object cannot be used for queries again.
        /// </summary>
        public void Dispose()
        {
            if (!disposing)
            {
                this.disposing = true;
                if (this.currentList != null)
                {
                    this.currentList.Clear();
                    this.currentList = null;
                }
                if (this.model != null)
                {
                    this.model.Dispose();
                    this.model = null;
                }
                if (this._slotovi != null)
                {
                    foreach (MSlot zlot in this._slotovi.Values)
                        zlot.Dispose();
                    this._slotovi.Clear();
                    this._slotovi = null;
                }
            }
        }

        /// <summary>
        /// Callback the sync methods use to inform the user. Callers here pass an order id or null
        /// as the entity, a message and true for messageOnly.
        /// </summary>
        public delegate bool SyncConfirmation(Object entity, String message, bool messageOnly);

        /// <summary>
        /// If the aggregate list holds more entries than linecount, the whole list is rebuilt
        /// instead of syncing by id. For example, 40 entries with linecount 25 trigger a rebuild. A
        /// null linecount makes the comparison false, so the per-id path is taken.
        /// </summary>
        public void syncPorudzbine(Int32[] pIDs, int? linecount, SyncConfirmation conf)
        {
            try
            {
                this.model.Configuration.AutoDetectChangesEnabled = false;
                if (currentList.Count() > linecount)
                {
                    pribaviListuPorudzbina();
                }
                else
                {
                    if (pIDs != null)
                    {
                        foreach (Int32 pid in pIDs)
                        {
                            // Ids not found are skipped silently. Find returns the tracked
                            // instance if there is one, and Reload then brings its values up to
                            // date from the database.
                            PorudzbineSignalling psfind = model.PorudzbineSignalling.Find(pid);
                            if(psfind != null)
                            {
                                if (currentP != null && currentP.pID == pid)
                                {
                                    conf(pid, "Porudžbina sa kojom trenutno radite će biti osvežena. Proverite njene osnovne podatke.", true);
                                }
                                this.model.Entry(psfind).Reload();

                                PorudzbineZadaciAgregat pz = currentList.Where(i => i.porudzbina != null && i.porudzbina.pID == pid).FirstOrDefault();
                                // A closed order is dropped from the list, and an order not yet
                                // listed is fetched and added. An order already listed and still
                                // open keeps its existing aggregate.
                                if (pz != null && pz.porudzbina.stID >= (byte)StatusiEnum.ESTATPOR.Zatvoren)
                                {
                                    currentList.Remove(pz);
                                }
                                else if (pz == null)
                                {
                                    pz = pribaviPorudzbinu(pid);
                                    if (pz != null)
                                        currentList.Add(pz);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.model.Configuration.AutoDetectChangesEnabled = true;
            }
        }
        /// <summary>
        /// Uses the same count-based switch to a full rebuild as syncPorudzbine. Otherwise each id
        /// is reloaded as a header if one exists. If not, it is reloaded as an order, and the user
        /// is told that the order has no header. Ids matching neither are ignored.
        /// </summary>
        public void syncHedere(Int32[] pIDs, int? linecount, SyncConfirmation conf)
        {
            try
            {
                this.model.Configuration.AutoDetectChangesEnabled = false;
                if (currentList.Count() > linecount)
                {
                    pribaviListuPorudzbina();
                }
                else {
                    if (pIDs != null)
                    {
                        foreach (Int32 pid in pIDs)
                        {
                            PorudzbineHederi pihd = model.PorudzbineHederi.Find(pid);
                            if (pihd != null)
                            {
                                this.model.Entry(pihd).Reload();
                            }
                            else
                            {
                                PorudzbineSignalling pz = model.PorudzbineSignalling.Find(pid);
                                if (pz != null)
                                {
                                    this.model.Entry(pz).Reload();
                                    conf(pid, "Porudzbina sa pID-om: '" + pid.ToString() + "' je ostala bez hedera. Zapišite pID i javite administratoru.", true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.model.Configuration.AutoDetectChangesEnabled = true;
            }
        }
        
        /// <summary>
        /// Reloads each given exchange line and returns the order id of each one found, one entry
        /// per line, so an order can appear more than once. Unknown line ids are reported together
        /// in a single callback after the loop.
        /// </summary>
        public Int32[] syncLinije(Int32[] paIDs, int? linecount, SyncConfirmation conf)
        {
            List<int> pIDs = new List<int>();
            List<int> notassigned = new List<int>();
            try
            {
                this.model.Configuration.AutoDetectChangesEnabled = false;
                    if (paIDs != null)
                    {
                        foreach (Int32 paid in paIDs)
                        {
                            PorudzbineRazmena paidr = model.PorudzbineRazmena.Find(paid);
                            if(paidr != null)
                            {
                                this.model.Entry(paidr).Reload();
                                pIDs.Add(paidr.pID);
                            }
                            else
                            {
                                notassigned.Add(paid);
                            }
                        }
                        if (notassigned != null && notassigned.Count > 0)
                        {
                            conf(null, String.Format("Linije porudžbine: \n\r {0} \n\r ne pripadaju ni jednoj porudžbini. Obratite pažnju!", String.Join(",", notassigned.ToArray())),true);
                        }
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.model.Configuration.AutoDetectChangesEnabled = true;
            }
            return pIDs.ToArray();
        }
        /// <summary>
        /// The order id is read through the task's parent exchange line before the reload, and each
        /// order is listed once. The aggregate of every affected order is then recalculated, and
        /// the distinct order ids are returned. Unknown task ids are reported together in one
        /// callback.
        /// </summary>
        public Int32[] syncZadatke(Int32[] zpaIDs, int? linecount, SyncConfirmation conf)
        {
            List<int> pIDs = new List<int>();
            List<int> notassigned = new List<int>();
            try
            {
                this.model.Configuration.AutoDetectChangesEnabled = false;
                    if (zpaIDs != null)
                    {
                        foreach (Int32 paid in zpaIDs)
                        {
                            Int32 pid = 0;
                            PorudzbineZadaciLinije paidr = model.PorudzbineZadaciLinije.Find(paid);
                            if(paidr != null)
                            {
                                pid = paidr.PorudzbineRazmena.pID;
                                this.model.Entry(paidr).Reload();
                                if (!pIDs.Contains(pid))
                                    pIDs.Add(pid);
                            }
                            else
                            {
                                notassigned.Add(paid);
                            }
                        }
                        if (notassigned != null && notassigned.Count > 0)
                        {
                            conf(null, String.Format("Linije zadataka: \n\r {0} \n\r ne pripadaju ni jednoj porudžbini. Obratite pažnju!", String.Join(",", notassigned.ToArray())), true);
                        }
                        if (pIDs != null && pIDs.Count > 0)
                        {
                            foreach (int pid in pIDs)
                            {
                                tryRecalcAgregate(pid);
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.model.Configuration.AutoDetectChangesEnabled = true;
            }
            return pIDs.ToArray();
        }
        
        /// <summary>
        /// Only orders already in the aggregate list are recalculated. The new values are copied
        /// into the existing object instead of replacing it, so anything bound to that list item
        /// keeps the same instance. On any failure the aggregate keeps its previous values.
        /// </summary>
        private void tryRecalcAgregate(Int32 pID)
        {
            try
            {
                this.model.Configuration.AutoDetectChangesEnabled = false;
                if (currentList != null)
                {
                    PorudzbineZadaciAgregat target = currentList.Where(i => i.porudzbina.pID == pID).FirstOrDefault();
                    if (target != null)
                    {
                        var upit = agregatiPorudzbina(model.PorudzbineRazmena.Where(pr => pr.pID == pID));

                        if (upit.Any())
                        {
                            PorudzbineZadaciAgregat noviAgregat = upit.FirstOrDefault();
                            target.imaNedodeljenih = noviAgregat.imaNedodeljenih;
                            target.imaZadataka = noviAgregat.imaZadataka;
                            target.maxStatus = noviAgregat.maxStatus;
                            target.maxZversion = noviAgregat.maxZversion;
                            target.minStatus = noviAgregat.minStatus;
                            target.minZversion = noviAgregat.minZversion;
                            target.linija = noviAgregat.linija;
                            target.pikova = noviAgregat.pikova;
                            target.ukMasa = noviAgregat.ukMasa;
                        }
                    }
                }

            }
            catch (Exception)
            {
                // potiskujemo za sad
            }
            finally
            {
                this.model.Configuration.AutoDetectChangesEnabled = true;
            }
        }
    }
}

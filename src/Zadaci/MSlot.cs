/*
 * Each slot picks a subset of the order lines supplied by lookupSveLinije and reports figures over
 * that subset. A magacin slot filters by shelf-address prefix and by a weight split, preostalo
 * keeps lines with no task, and total keeps every line. Nothing is cached: each figure and each
 * rebuild of zadaciStanice calls formirajListu again, so the lookup delegates must be assigned
 * before any of them is read or GranicnaTezina is set. The static totalUpdate event links slots:
 * when a magacin slot changes, every live total and preostalo slot re-raises its own change
 * notifications.
 */
using SolviTec.Porudzbine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SolviTec.Zadaci
{
    public class MSlot : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gives the prefixes that a magacin slot without its own PrefiksAdrese excludes, so that
        /// slot keeps only lines no listed prefix matches.
        /// </summary>
        public delegate string[] lookupSvePrefikseDELG();
        public lookupSvePrefikseDELG lookupSvePrefikse;
        /// <summary>
        /// Source of every line that all slot types filter; a null result makes formirajListu and
        /// the figure properties return null.
        /// </summary>
        public delegate List<PorudzbineRazmena> lookupSveLinijeDelg();
        public lookupSveLinijeDelg lookupSveLinije;
        /// <summary>
        /// Used only when a total slot rebuilds zadaciStanice, to add rows for stations that have
        /// no picks.
        /// </summary>
        public delegate List<Stanice> lookupSveStaniceDELG();
        public lookupSveStaniceDELG lookupSveStanice;
        /// <summary>
        /// For a magacin slot that is not komplet, nedefinisan always makes formirajListu throw,
        /// and any other value throws when GranicnaTezina is null; none with a limit set applies no
        /// weight filter.
        /// </summary>
        public enum MPODELA
        {
            nedefinisan = 0,
            komplet,
            donji,
            gornji,
            none
        }
        /// <summary>
        /// nedefinisan and none match no branch in formirajListu, so such a slot reports null
        /// figures and an empty zadaciStanice.
        /// </summary>
        public enum MSLOTTIP
        {
            nedefinisan = 0,
            magacin,
            total,
            preostalo,
            none
        }

        private decimal? _granicnaTezina;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot turn it null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler ea = PropertyChanged;
            if (ea != null)
            {
                ea(this, new PropertyChangedEventArgs(name));
            }
        }
        private MSLOTTIP _tip;
        public MSLOTTIP Tip { get { return _tip; } }
        private MPODELA _alokacija;
        public MPODELA Alokacija { get { return _alokacija; } }
        private string _naziv;
        private string _prefiks;
        public string PrefiksAdrese { get { return _prefiks; } }
        public string Naziv { get { return _naziv; } }
        private string _opis;
        public string Opis { get { return _opis; } set { _opis = value; OnPropertyChanged("Opis"); } }
        /// <summary>
        /// A new limit moves lines between the donji and gornji slots, so besides its own refresh a
        /// magacin slot also fires totalUpdate.
        /// </summary>
        public decimal? GranicnaTezina {
            get {
                return _granicnaTezina;
            }
            set {
                _granicnaTezina = value;
                signalChange();
                signalTotalUpdate();
            }
        }
        /// <summary>
        /// Total and preostalo slots subscribe to the static event, which keeps them referenced
        /// until Dispose removes the handler.
        /// </summary>
        public MSlot(string naziv, string prefiksadrese, MSLOTTIP tip, MPODELA alokacija, decimal? granicnatezina)
        {
            _naziv = naziv;
            _prefiks = prefiksadrese;
            _tip = tip;
            _alokacija = alokacija;
            _granicnaTezina = granicnatezina;

            if (_tip == MSLOTTIP.total || _tip == MSLOTTIP.preostalo) {
                totalUpdate += MSlot_totalUpdate;
            }
            _zsta = new BindingList<ZadaciStanice>();
        }
        /// <summary>
        /// Sets _opis directly, so no PropertyChanged is raised for it during construction.
        /// </summary>
        public MSlot(string naziv, string opis, string prefiksadrese, MSLOTTIP tip, MPODELA alokacija, decimal? granicnatezina)
        {
            _naziv = naziv;
            _prefiks = prefiksadrese;
            _tip = tip;
            _alokacija = alokacija;
            _granicnaTezina = granicnatezina;

            if (_tip == MSLOTTIP.total || _tip == MSLOTTIP.preostalo) {
                totalUpdate += MSlot_totalUpdate;
            }
            _zsta = new BindingList<ZadaciStanice>();
            _opis = opis;
        }

        /// <summary>
        /// Static, so one invocation list is shared by every MSlot instance: magacin slots raise it
        /// and total or preostalo slots handle it.
        /// </summary>
        private static event PropertyChangedEventHandler totalUpdate;
        /// <summary>
        /// Calls only signalChange and not signalTotalUpdate, so one event never sets off another
        /// and no loop occurs.
        /// </summary>
        private void MSlot_totalUpdate(object sender, PropertyChangedEventArgs e)
        {
            signalChange();
        }
        public void Refresh()
        {
            signalChange();
            signalTotalUpdate();
        }
        /// <summary>
        /// zadaciStanice is rebuilt before the notifications, so a bound view that reads the
        /// figures and the list sees the same state; each notified getter recomputes formirajListu.
        /// </summary>
        private void signalChange() {
            refreshZSTA();
            
            OnPropertyChanged("Artikala");
            OnPropertyChanged("Pikova");
            OnPropertyChanged("NetoMasa");
            OnPropertyChanged("granicnatezina");
        }
        /// <summary>
        /// Only magacin slots raise it, since total and preostalo figures depend on the lines that
        /// those slots divide up.
        /// </summary>
        private void signalTotalUpdate() {
            if (Tip == MSLOTTIP.magacin && totalUpdate != null)
                totalUpdate(this, new PropertyChangedEventArgs("granicnatezina"));
        }
        public List<PorudzbineRazmena> formirajListu()
        {
            List<PorudzbineRazmena> result = null;
            List<PorudzbineRazmena> slb = lookupSveLinije();
            
            if (slb != null) {
                if (this.Tip == MSLOTTIP.magacin) {
                    // An identity Select turns the list into a deferred sequence, so the Where
                    // filters that follow only stack up and run once, in the final ToList.
                    IEnumerable<PorudzbineRazmena> tmp = slb.Select(pr => pr);
                    
                    if (this.PrefiksAdrese != null)
                    {
                        // A line without a shelf address never matches a prefixed slot.
                        tmp = tmp.Where(pr => pr.Artikli.adrpolice != null && pr.Artikli.adrpolice.StartsWith(this.PrefiksAdrese));
                    }
                    else
                    {
                        string[] lsp = lookupSvePrefikse();
                        if (lsp != null)
                        {
                            foreach (string prefiks in lsp)
                            {
                                // Each foreach iteration has its own prefiks variable, so every
                                // deferred Where keeps its own prefix. A line without an address
                                // stays here.
                                tmp = tmp.Where(pr => pr.Artikli.adrpolice == null || !pr.Artikli.adrpolice.StartsWith(prefiks));
                            }
                        }
                    }
                    
                    // With GranicnaTezina 5, a donji slot keeps a line of weight 4.9, while a
                    // gornji slot keeps lines of weight 5 and 7, so a weight exactly at the limit
                    // goes to gornji.
                    if (Alokacija != MPODELA.komplet) {
                        if (GranicnaTezina.HasValue && Alokacija != MPODELA.nedefinisan) {
                            if (Alokacija == MPODELA.donji) {
                                tmp = tmp.Where(i => i.Artikli.netoMasa < GranicnaTezina);
                            }
                            else if (Alokacija == MPODELA.gornji) {
                                tmp = tmp.Where(i => i.Artikli.netoMasa >= GranicnaTezina);
                            }
                        }
                        else
                            throw new Exception("Slot nije ispravno konfigurisan.");
                    }

                    // The default string comparer puts null addresses first, which can only happen
                    // in a slot without a prefix.
                    result = tmp.OrderBy(i => i.Artikli.adrpolice).ToList();
                }
                else if (this.Tip == MSLOTTIP.preostalo) {
                    result = slb.Where(pr => pr.PorudzbineZadaciLinije == null).ToList();
                }
                else if (this.Tip == MSLOTTIP.total) {
                    // A new list of the same line objects, so a caller cannot change the list that
                    // the lookup returned.
                    result = slb.Select(pr => pr).ToList();
                }
            }
            return result;
        }
        /// <summary>
        /// Counts lines, not distinct articles; the per-station rows count distinct artID instead.
        /// </summary>
        public int? Artikala
        {
            get {
                int? result = null;
                List<PorudzbineRazmena> lpr = formirajListu();
                if( lpr!=null) {
                    result = lpr.Count();
                }
                return result;
            }
        }
        public decimal? Pikova
        {
            get {
                decimal? result = null;
                List<PorudzbineRazmena> lpr = formirajListu();
                if (lpr != null) {
                    // Each line is rounded up on its own: trazeno 10 with faktorp 4 gives 3 picks.
                    // faktorp must have a value, or Value throws.
                    result = lpr.Sum(i => Math.Ceiling(i.trazeno / i.Artikli.faktorp.Value));
                }
                return result;
            }
        }
        public decimal? NetoMasa
        {
            get {
                decimal? result = null;
                List<PorudzbineRazmena> lpr = formirajListu();
                if (lpr != null) {
                    // Grouping by artID gives the same total as a plain sum, e.g. two lines of one
                    // article with trazeno 2 and 3 at weight 1.5 give 7.5.
                    result = lpr.GroupBy(sl => sl.artID).Select(agr => new { tr = agr.Sum(i => i.trazeno * i.Artikli.netoMasa) }).Sum(i => i.tr);
                }
                return result;
            }
        }
        /// <summary>
        /// Lines that have no task are skipped, so a slot with lines but no tasks gives an empty
        /// list, not null.
        /// </summary>
        public List<PorudzbineZadaciLinije> Zadaci
        {
            get {
                List<PorudzbineZadaciLinije> zadaci = null;
                List<PorudzbineRazmena> data = formirajListu();
                if (data != null) {
                    zadaci = data.Where(pr => pr.PorudzbineZadaciLinije != null).Select(pr => pr.PorudzbineZadaciLinije).ToList();
                }
                return zadaci;
            }
        }
        /// <summary>
        /// Clear and each Add raise ListChanged on the BindingList, so bound views follow the
        /// rebuild; for a preostalo slot the list stays empty.
        /// </summary>
        private void refreshZSTA() {
            _zsta.Clear();
            if (Tip == MSLOTTIP.magacin)
            {
                List<PorudzbineZadaciLinije> zdl = Zadaci;
                if (zdl != null)
                {
                    // Rows are grouped by station object, and groups with no picks are dropped;
                    // only these magacin rows get Parent set.
                    foreach (ZadaciStanice zsta in zdl.GroupBy(pzl => pzl.Stanice)
                                                                .Select(grp => new ZadaciStanice
                                                                {
                                                                    Parent = this,
                                                                    stanica = grp.Key,
                                                                    artikala = grp.Select(i => i.PorudzbineRazmena.artID).Distinct().Count(),
                                                                    pikova = grp.Sum(i => Math.Ceiling(i.PorudzbineRazmena.trazeno / i.PorudzbineRazmena.Artikli.faktorp.Value)),
                                                                    netoMasa = grp.Sum(i => i.PorudzbineRazmena.Artikli.netoMasa * i.PorudzbineRazmena.trazeno)
                                                                }))
                    {
                        if( zsta.pikova>0)
                            _zsta.Add(zsta);
                    }
                }
            }
            else if (Tip == MSLOTTIP.total)
            {
                // If the station lookup returns null, the total list stays empty even when tasks
                // exist.
                List<Stanice> allStanice = lookupSveStanice();
                List<PorudzbineZadaciLinije> zdl = Zadaci;
                HashSet<int> stanicaID = new HashSet<int>();
                bool dodat0 = false;
                if (allStanice != null)
                {
                    if (zdl != null)
                    {
                        foreach (ZadaciStanice zsta in zdl.GroupBy(pzl => pzl.Stanice)
                                                                    .Select(grp => new ZadaciStanice
                                                                    {
                                                                        stanica = grp.Key,
                                                                        artikala = grp.Select(i => i.PorudzbineRazmena.artID).Distinct().Count(),
                                                                        pikova = grp.Sum(i => Math.Ceiling(i.PorudzbineRazmena.trazeno / i.PorudzbineRazmena.Artikli.faktorp.Value)),
                                                                        netoMasa = grp.Sum(i => i.PorudzbineRazmena.Artikli.netoMasa * i.PorudzbineRazmena.trazeno)
                                                                    }))
                        {
                            if (zsta.pikova > 0)
                            {
                                // A null key collects task lines that have no station, and dodat0
                                // records that this row already exists.
                                if (zsta.stanica == null)
                                    dodat0 = true;
                                else
                                //ako razlog dodavanja nije taj sto je stanica 0
                                    stanicaID.Add(zsta.stanica.stnID);
                                _zsta.Add(zsta);
                            }
                        }
                    }
                    
                    // Stations whose group had zero picks were never added to stanicaID, so they
                    // also get an empty row here.
                    foreach (Stanice stn in allStanice)
                    {
                        if (!stanicaID.Contains(stn.stnID))
                            _zsta.Add(new ZadaciStanice
                            {
                                stanica = stn
                            });
                    }
                    // Ensures the total list always ends up with one row that has no station.
                    if (!dodat0)
                        _zsta.Add(new ZadaciStanice());
                }
            }
        }
        /// <summary>
        /// Created once in the constructor and never replaced, so a binding to zadaciStanice stays
        /// attached across rebuilds.
        /// </summary>
        private BindingList<ZadaciStanice> _zsta;
        public BindingList<ZadaciStanice> zadaciStanice
        {
            get {
                return _zsta;
            }
        }
        private bool disposing;
        /// <summary>
        /// The flag makes later calls do nothing; for a magacin slot the removal finds no handler
        /// and changes nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposing)
            {
                disposing = true;
                
                //otkacivanje delegata
                totalUpdate -= MSlot_totalUpdate;

            }
        }
    }
}

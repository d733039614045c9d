/*
 * Keeps a bindable list of counts and one selected count, and changes them through a long-lived
 * Entity Framework context. Callers add, rename, delete or close counts; renaming and deleting are
 * allowed only while a count's status is below Predat. Closing runs a stored procedure and then
 * marks the count Predat. syncPopise and syncPopisLinije take changed IDs and a reported row count
 * and patch the count list or the selected count's lines in place, reading everything again when
 * more rows are held locally than reported. Station changes go through the selected count's link
 * rows and then rebuild its station list, so trenutniPopis must be set before any line or station
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data;
using System.ComponentModel;
using SolviTec.DataFactories;

namespace SolviTec.Popis
{
    public partial class AktivniPopisi : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced by cleanupData whenever pribaviListuPopisa rebuilds the list, so entities loaded
        /// before that call stay tied to the disposed context.
        /// </summary>
        private MSWEntities model;
        /// <summary>
        /// The list callers bind through ListaPopisa; the sync methods add and remove items in
        /// place so bindings see each change, and Dispose sets it to null.
        /// </summary>
        private BindingList<PopisiAgregat> listaPopisa;
        /// <summary>
        /// The selected count; line and station methods read this aggregate, and most of them do
        /// nothing or return null while it is null.
        /// </summary>
        private PopisiAgregat _currentPopis;
        /// <summary>
        /// Lets a second Dispose call return without doing anything.
        /// </summary>
        private bool disposing = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public BindingList<PopisiAgregat> ListaPopisa { get { return listaPopisa; } }

        /// <summary>
        /// The list starts empty until osveziListuPopisa or syncPopise fills it.
        /// </summary>
        public AktivniPopisi()
        {
            listaPopisa = new BindingList<PopisiAgregat>();
            model = ModelFactory.getMSWModel();
        }

        public void osveziListuPopisa()
        {
            pribaviListuPopisa();
        }

        /// <summary>
        /// A plain setter: selecting a count loads nothing and raises no PropertyChanged, so lines
        /// and stations appear only after a later getLinijePopisa, getStanice or sync call.
        /// </summary>
        public PopisiAgregat trenutniPopis
        {
            get { return _currentPopis; }
            set { _currentPopis = value; }
        }

        /// <summary>
        /// Builds the aggregate for one count: its number of task lines and the lowest and highest
        /// version and zstID among them, on the current context. Returns null when no count has
        /// this ID, and wraps any failure.
        /// </summary>
        private PopisiAgregat pribaviPopis(int popID)
        {
            PopisiAgregat retval = null;
            try
            {
                var pops = agregatiPopisa(model.Popisi.Where(pr => pr.popID == popID));
                if (pops.Any())
                {
                    retval = pops.FirstOrDefault();
                }
            }
            catch (Exception x)
            {
                // The original error is kept as the inner exception.
                throw new Exception("Došlo je do greške prilikom pribavljanja dokumenata.", x);
            }
            return retval;
        }

        public void dodajNoviPopis(string naziv, string lokacija)
        {
            try
            {
                // Null, empty and whitespace-only names are rejected before any database work.
                if (naziv == null || naziv.Trim() == "")
                {
                    throw new ArgumentException("Obavezno je navesti naziv dokumenata.");
                }
                if (lokacija == null || lokacija.Trim() == "")
                {
                    throw new ArgumentException("Obavezno je uneti lokaciju.");
                }

                // A separate short-lived context saves the new row, apart from the shared model;
                // osveziListuPopisa is then called to rebuild the list.
                using (var model = ModelFactory.getMSWModel())
                {
                    Popisi po = new Popisi();
                    po.naziv = naziv;
                    po.lokacija = lokacija;
                    // New counts start in status Nov with a local start time.
                    po.stID = (byte)StatusiEnum.ESTAPOP.Nov;
                    po.tzapoceto = DateTime.Now;
                    model.Popisi.Add(po);
                    model.SaveChanges();
                }

                osveziListuPopisa();
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        public void izmeniPopis(int? popID, string naziv, string lokacija)
        {
            try
            {
                // A null ID throws, but an ID with no row in the database returns quietly with
                // nothing changed.
                if (popID != null)
                {
                    if (naziv == null || naziv.Trim() == "")
                    {
                        throw new ArgumentException("Obavezno je navesti naziv dokumenata.");
                    }
                    if (lokacija == null || lokacija.Trim() == "")
                    {
                        throw new ArgumentException("Obavezno je uneti lokaciju.");
                    }

                    var po = model.Popisi.Find(popID);
                    if (po != null)
                    {
                        // Only counts whose status is below Predat may be renamed; a count already
                        // handed over raises an error instead.
                        if (po.stID < (byte)StatusiEnum.ESTAPOP.Predat)
                        {
                            po.naziv = naziv;
                            po.lokacija = lokacija;
                            model.SaveChanges();
                            osveziListuPopisa();
                        }
                        else
                        {
                            throw new Exception(string.Format("Popis '{0}'({1:0}) je već poslat u NAVision.", po.naziv, po.popID));
                        }
                    }
                }
                else
                {
                    throw new ArgumentException("ID dokumenata nije dostavljen.");
                }
            }
            catch (Exception x)
            {
                // Every failure, validation included, reaches the caller as a plain Exception
                // whose message joins the outer message and the first inner one; the original
                // exception is not attached.
                throw new Exception(string.Format("Popis ({0:0}) ne može da se menja. \n\r {1}", popID, x.Message + (x.InnerException != null ? "\n\r" + x.InnerException.Message : "")));
            }
        }

        public void brisiPopis(int? popID)
        {
            try
            {
                // Unlike izmeniPopis, a null ID or a missing row leaves everything unchanged
                // without an error.
                if (popID != null)
                {
                    var po = model.Popisi.Find(popID);
                    if (po != null)
                    {
                        // Same status rule as izmeniPopis: deletion is allowed only below Predat.
                        if (po.stID < (byte)StatusiEnum.ESTAPOP.Predat)
                        {
                            model.Popisi.Remove(po);
                            model.SaveChanges();
                            osveziListuPopisa();
                        }
                        else
                        {
                            throw new Exception(string.Format("Popis '{0}'({1:0}) je već poslat u NAVision.", po.naziv, po.popID));
                        }
                    }
                }
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("Popis ({0:0}) ne može da se briše. \n\r {1}", popID, x.Message + (x.InnerException != null ? "\n\r" + x.InnerException.Message : "")));
            }
        }

        public void zakljuciPopis(PopisiAgregat selpop)
        {
            try
            {
                // With no context or no selected aggregate the call does nothing.
                if (model != null && selpop != null)
                {
                    // Reloading first overwrites the tracked entity with database values, so the
                    // status saved below starts from the current row.
                    model.Entry(selpop.popis).Reload();
                    try
                    {
                        // The procedure is called whatever the current status; if it throws, stID
                        // is not changed and nothing is saved here.
                        model.MSW_P_S_ZakljuciPopis_NAV(selpop.popis.popID);
                        // Once saved as Predat, later izmeniPopis and brisiPopis calls refuse this
                        // count.
                        selpop.popis.stID = (byte)StatusiEnum.ESTAPOP.Predat;
                        model.SaveChanges();
                    }
                    catch (Exception x)
                    {
                        throw new Exception("Pojavio se problem prilikom predaje dokumenata u NAV bazu." + x.Message + (x.InnerException != null ? "\n\r" + x.InnerException.Message : ""));
                    }
                }
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        public void syncPopise(int[] popIDs, int? linecount)
        {
            try
            {
                // Change detection is off while entities are found and reloaded; the finally block
                // turns it back on even after an error.
                model.Configuration.AutoDetectChangesEnabled = false;
                // Comparing with a null linecount is false, so null always takes the per-ID path.
                // Example: 12 local counts against a reported 10 means rows went away, so the
                // whole list is read again.
                if (listaPopisa.Count() > linecount)
                {
                    pribaviListuPopisa();
                }
                else if (popIDs != null)
                {
                    foreach (int popID in popIDs)
                    {
                        // IDs with no row are skipped, so a deleted count stays listed until a
                        // full read.
                        Popisi po = model.Popisi.Find(popID);
                        if (po != null)
                        {
                            // Find can return the entity already tracked; Reload refreshes it with
                            // the row's current values before the status test.
                            model.Entry(po).Reload();
                            PopisiAgregat pa = listaPopisa.Where(i => i.popis.popID == popID).FirstOrDefault();
                            // Counts at Zatvoren or a later status leave the list, unknown IDs are
                            // built through pribaviPopis and appended, and counts already listed
                            // below Zatvoren keep their place.
                            if (pa != null && pa.popis.stID >= (byte)StatusiEnum.ESTAPOP.Zatvoren)
                            {
                                listaPopisa.Remove(pa);
                            }
                            else if (pa == null)
                            {
                                pa = pribaviPopis(popID);
                                if (pa != null)
                                    listaPopisa.Add(pa);
                            }
                        }
                    }
                }                
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                model.Configuration.AutoDetectChangesEnabled = true;
            }
        }

        /// <summary>
        /// Needs a current count with a loaded linije list as soon as any ID is found. Found lines
        /// are updated in place or appended. IDs whose rows are gone are skipped; when the current
        /// count holds more lines than linecount, its lines are read again instead.
        /// </summary>
        public void syncPopisLinije(int[] popaIDs, int? linecount)
        {
            try
            {
                model.Configuration.AutoDetectChangesEnabled = false;
                // Same size test as syncPopise, but on the current count's lines; a null
                // linecount, or a count whose lines were never loaded, skips the full read.
                if (_currentPopis != null && _currentPopis.linije != null && _currentPopis.linije.Count() > linecount)
                {
                    getLinijePopisa();
                }
                else if (popaIDs != null)
                {
                    foreach (int popaID in popaIDs)
                    {
                        PopisiLinijeZadaci pl = model.PopisiLinijeZadaci.Find(popaID);
                        // Lines of other counts are not the current count's.
                        if (pl != null && pl.popID == _currentPopis.popis.popID)
                        {
                            // Reload refreshes the tracked row so the copied values are current.
                            model.Entry(pl).Reload();
                            // A line already shown is updated in place, keeping its position in
                            // the bound list; a new one is appended at the end.
                            LinijaPopisa l = _currentPopis.linije.Where(i => i.popaID == pl.popaID).FirstOrDefault();
                            if (l == null)
                            {
                                l = new LinijaPopisa();
                                popuniLinijuPopisa(ref l, pl);
                                _currentPopis.linije.Add(l);
                            }
                            else
                            {
                                popuniLinijuPopisa(ref l, pl);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                model.Configuration.AutoDetectChangesEnabled = true;
            }
        }

        /// <summary>
        /// Copies one task row, with its article, unit and station names, into a display line and
        /// then classifies the line's address.
        /// </summary>
        private void popuniLinijuPopisa(ref LinijaPopisa pl, PopisiLinijeZadaci pz)
        {
            try
            {
                if (pl != null && pz != null)
                {
                    pl.adresa = pz.adrpolice;
                    pl.artID = pz.artID;
                    pl.artikal = pz.Artikli.artikal;
                    pl.kolicina = pz.kolicina;
                    pl.opis = pz.Artikli.opis;
                    pl.popaID = pz.popaID;
                    pl.popID = pz.popID;
                    pl.sifraJM = pz.Artikli.JediniceMere.sifraJM;
                    pl.stanica = pz.Stanice.nazivStanice;
                    pl.stnID = pz.stnID;
                    pl.vreme = pz.tzapoceto;
                }
                // The two reference addresses are the article's adrpolice and adrpolice2 values.
                pl.stdAdresa = pz.Artikli.adrpolice;
                pl.stdAdresa2 = pz.Artikli.adrpolice2;
                // Ordinal, case-sensitive comparison. Example: adresa A1 with article addresses B2
                // and A1 gives Sekundarna; a match on both gives Primarna because that test comes
                // first, and a null adresa matches a null stdAdresa.
                if (pl.adresa == pl.stdAdresa)
                {
                    pl.adrStatus = (byte)StatusiEnum.ESTATADR.Primarna;
                }
                else if (pl.adresa == pl.stdAdresa2)
                {
                    pl.adrStatus = (byte)StatusiEnum.ESTATADR.Sekundarna;
                }
                else
                {
                    pl.adrStatus = (byte)StatusiEnum.ESTATADR.Nepoznata;
                }
                // The text is the enum member name, such as Primarna.
                pl.adrStatusString = ((StatusiEnum.ESTATADR)pl.adrStatus).ToString();
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Every call rebuilds the whole station list of the current count, whatever IDs or line
        /// count arrive.
        /// </summary>
        public void syncPopiseStanice(PopisChangePoller.PopStanID[] pstnIDs, int? linecount)
        {
            try
            {
                model.Configuration.AutoDetectChangesEnabled = false;
                ReloadStanice();
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                model.Configuration.AutoDetectChangesEnabled = true;
            }
        }

        /// <summary>
        /// Disposes the shared context and opens a fresh one; entities read through the old context
        /// are no longer tracked, so later SaveChanges calls do not see edits made to them.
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

        public BindingList<StaniceAgregat> getStanice()
        {
            // Returns the aggregate's own list after refilling it, so the same instance stays
            // bound between calls; null when nothing is selected.
            if (_currentPopis != null)
            {
                ReloadStanice();
                return _currentPopis.stanice;
            }
            return null;
        }

        public void ReloadStanice()
        {
            if (_currentPopis != null)
            {
                // Groups every row of the view by station; rows with a null popID add to neither
                // dodeljena nor dokumenata. Example: a station with rows for counts 5 and 7 and
                // one with no count, with count 7 selected, gives dodeljena true, dokumenata 2 and
                // nepoznateAdrese from the count-7 row.
                var stanice = from stn in model.MSW_VW_Stanice_Popisi
                            group stn by stn.stnID into grp
                            select new StaniceAgregat()
                            {
                                // nepoznateAdrese is false when the station has no row for the
                                // selected count.
                                stnID = grp.FirstOrDefault().stnID,
                                nepoznateAdrese = grp.Where(i => i.popID == _currentPopis.popis.popID).Any() ? (bool)grp.Where(i => i.popID == _currentPopis.popis.popID).FirstOrDefault().nepAdrese : false,
                                nazivStanice = grp.FirstOrDefault().nazivStanice,
                                dodeljena = grp.Where(i => i.popID != null && i.popID == _currentPopis.popis.popID).Any(),
                                dokumenata = grp.Where(i => i.popID != null).Select(i => i.popID).Distinct().Count()
                            };

                // The list is cleared before the deferred query runs in the loop below, so a
                // failing query leaves it empty rather than stale.
                if (_currentPopis.stanice == null) _currentPopis.stanice = new BindingList<StaniceAgregat>();
                else _currentPopis.stanice.Clear();

                foreach (var sa in stanice)
                {
                    _currentPopis.stanice.Add(sa);
                }
            }
        }

        public BindingList<LinijaPopisa> getLinijePopisa()
        {
            if (_currentPopis != null)
            {
                // The inner join with Artikli keeps only lines whose article exists; adrStatus
                // starts as Nedefinisana and is replaced in the loop.
                var popLinijeNew = from pop in model.PopisiLinijeZadaci
                                   join art in model.Artikli
                                   on pop.artID equals art.artID
                                   where pop.popID == _currentPopis.popis.popID
                                   select new LinijaPopisa()
                                   {
                                       popID = pop.popID,
                                       popaID = pop.popaID,
                                       artikal = pop.Artikli.artikal,
                                       opis = pop.Artikli.opis,
                                       adresa = pop.adrpolice,
                                       stdAdresa = pop.Artikli.adrpolice,
                                       stdAdresa2 = pop.Artikli.adrpolice2,
                                       kolicina = pop.kolicina,
                                       sifraJM = pop.Artikli.JediniceMere.sifraJM,
                                       vreme = pop.tzapoceto,
                                       stnID = pop.stnID,
                                       stanica = pop.Stanice.nazivStanice,
                                       adrStatus = (byte)StatusiEnum.ESTATADR.Nedefinisana
                                   };
                // Reusing and clearing the existing list keeps bound controls attached to the same
                // instance.
                if (_currentPopis.linije == null) _currentPopis.linije = new BindingList<LinijaPopisa>();
                else _currentPopis.linije.Clear();                

                foreach (var pln in popLinijeNew)
                {
                    _currentPopis.linije.Add(pln);
                    // Same rule as popuniLinijuPopisa: a match on the primary address first, then
                    // on the secondary, otherwise Nepoznata.
                    if (pln.adresa == pln.stdAdresa) pln.adrStatus = (byte)StatusiEnum.ESTATADR.Primarna;
                    else if (pln.adresa == pln.stdAdresa2) pln.adrStatus = (byte)StatusiEnum.ESTATADR.Sekundarna;
                    else pln.adrStatus = (byte)StatusiEnum.ESTATADR.Nepoznata;
                    pln.adrStatusString = ((StatusiEnum.ESTATADR)(pln.adrStatus)).ToString();
                }
                return _currentPopis.linije;
            }
            return null;
        }

        /// <summary>
        /// Assigns the station to the selected count or removes that assignment; a missing argument
        /// or no selection makes the call do nothing.
        /// </summary>
        public void actDeactStanicu(bool activate, StaniceAgregat sta)
        {
            if (sta != null && model != null && _currentPopis != null)
            {
                try
                {
                    Popisi pp = _currentPopis.popis;
                    // The count and its matching link row are both reloaded so the existence test
                    // below reflects the database, not stale tracked data.
                    model.Entry(pp).Reload();
                    PopisiStanice psi = null;
                    foreach (var pst in pp.PopisiStanice)
                    {
                        if (pst.stnID == sta.stnID)
                        {
                            model.Entry(pst).Reload();
                            psi = pst;
                            break;
                        }
                    }
                    // Removing a link that does not exist, or adding one that does, throws; either
                    // error is wrapped below with the original as inner exception.
                    if (!activate)
                    {
                        if (psi != null)
                        {
                            pp.PopisiStanice.Remove(psi);
                            model.SaveChanges();
                        }
                        else
                        {
                            throw new Exception("Tražena stanica ne postoji na listi stanica kojima je dodeljen popis.");
                        }
                    }
                    else
                    {
                        if (psi == null)
                        {
                            // stnID.Value throws when the station has no ID; the link records the
                            // assignment in local time.
                            PopisiStanice psn = new PopisiStanice() { stnID = sta.stnID.Value, popID = _currentPopis.popis.popID, dodeljen = DateTime.Now };
                            pp.PopisiStanice.Add(psn);
                            model.SaveChanges();
                        }
                        else
                        {
                            throw new Exception("Traženoj stanici je popis već dodeljen.");
                        }
                    }
                    // Rebuilding the stations refreshes dodeljena and dokumenata after the change.
                    ReloadStanice();
                }
                catch (Exception x)
                {
                    throw new Exception("Došlo je do problema prilikom aktivacije/deaktivacije popisa na stanici. \n\r" + x.Message, x);
                }
            }
        }

        /// <summary>
        /// Sets nepAdrese on the selected count's link row for this station; a station not assigned
        /// to the count throws.
        /// </summary>
        public void postaviNepoznateAdrese(bool dozvoljeno, StaniceAgregat sta)
        {
            if (sta != null && model != null && _currentPopis != null)
            {
                try
                {
                    PopisiStanice psi = null;
                    psi = model.PopisiStanice.Where(pst => pst.popID == _currentPopis.popis.popID && (int?)pst.stnID == sta.stnID).FirstOrDefault();
                    if (psi != null)
                    {
                        psi.nepAdrese = dozvoljeno;
                        model.SaveChanges();
                    }
                    else
                    {
                        throw new Exception("Popis nije aktivan na datoj stanici.");
                    }
                }
                catch (Exception x)
                {
                    throw new Exception("Došlo je do problema prilikom promene podataka popisa. \n\r" + x.Message, x);
                }
                finally
                {
                    // The station list is rebuilt in finally, so it is refreshed after a failed
                    // save as well.
                    ReloadStanice();
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void Dispose()
        {
            if (!disposing)
            {
                // Set before any cleanup so a repeated call returns at once.
                disposing = true;
                if (listaPopisa != null)
                {
                    // Clearing before dropping the reference empties any control still bound to
                    // the list; afterwards ListaPopisa returns null.
                    listaPopisa.Clear();
                    listaPopisa = null;
                }
                if (model != null)
                {
                    model.Dispose();
                    model = null;
                }
            }
        }
    }
}

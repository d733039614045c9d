/*
 * Keeps a bindable list of per-worker state rows for a view and refreshes it on a one-second
 * timer. RadnikData holds one worker's station, module, documents, amounts and line-change times,
 * and raises PropertyChanged for its display values. RadniciStanjeManager supplies the timer, a
 * gate against overlapping ticks, and an entity model built the same way for every load. It leaves
 * the loading and change checks to subclasses. On each tick it raises noviPodaci when a subclass
 * reports a change; otherwise it only re-announces each row's elapsed times. startRefresh must run
 * before any tick, and stopRefresh and Dispose wait on the same gate the ticks use.
 */
using SolviTec.DataFactories;
using SolviTec.Util;
using System;
using System.ComponentModel;
using System.Threading;
using System.Timers;

namespace SolviTec.LogStateReports
{
    /// <summary>
    /// One worker's row. Only the display setters (names, documents, amounts, change dates) raise
    /// PropertyChanged; the row versions, IDs and LinijeCount change silently, so a bound view does
    /// not see them.
    /// </summary>
    public class RadnikData : INotifyPropertyChanged
    {
        #region InterNal Data

        private SQLRowVersion _dasV=null;
        private SQLRowVersion _dpsV=null;
        private SQLRowVersion _dpmV=null;
        private int? _stnACTlogID = null;
        private int? _stkLogID = null;
        private int? _stmodLogID = null;
        private short? _uID = null;
        private string _korisnik = null;
        /// <summary>
        /// Protected fields can be written by subclasses directly, which skips OnPropertyChanged; a
        /// view then shows the old value until some setter or ReloadVreme raises a notification.
        /// </summary>
        protected short? _stnID = null;
        private string _nazivStanice = null;
        private short? _logApModID = null;
        protected string _nazivModula = null;
        private BindingList<PikerPristupDokumentu> _dokumenti = null;
        private string _nazivDokumenta = null;
        protected decimal? _preostalo = null;
        protected decimal? _subpreostalo = null;
        protected DateTime? _poslednjaPromenaLinija = null;
        protected DateTime? _prvaPromenaLinija = null;
        private SQLRowVersion _linijeV = null;
        private int? _linijeCount = null;


        #endregion

        #region bindable FuncData

        public SQLRowVersion DasV
        {
            get { return _dasV; }
            set { _dasV = value; }
        }

        public SQLRowVersion DpsV
        {
            get { return _dpsV; }
            set { _dpsV = value; }
        }

        public SQLRowVersion DpmV
        {
            get { return _dpmV; }
            set { _dpmV = value; }
        }

        public int? stnACTlogID
        {
            get { return _stnACTlogID; }
            set { _stnACTlogID = value; }
        }

        public int? stkLogID
        {
            get { return _stkLogID; }
            set { _stkLogID = value; }
        }

        public int? stmodLogID
        {
            get { return _stmodLogID; }
            set { _stmodLogID = value; }
        }

        public short? UID
        {
            get { return _uID; }
            set { _uID = value; }
        }

        public string Korisnik
        {
            get { return _korisnik; }
            set { 
                _korisnik = value;
                OnPropertyChanged("Korisnik");
             }
        }

        public short? stnID
        {
            get { return _stnID; }
            set { _stnID = value; }
        }

        public string NazivStanice
        {
            get { return _nazivStanice; }
            set {
                _nazivStanice = value;
                OnPropertyChanged("NazivStanice");
            }
        }

        public short? logApModID
        {
            get { return _logApModID; }
            set { _logApModID = value; }
        }

        public string NazivModula
        {
            get { return _nazivModula; }
            set {
                _nazivModula = value;
                OnPropertyChanged("NazivModula");
            }
        }

        public BindingList<PikerPristupDokumentu> Dokumenti
        {
            get { return _dokumenti; }
            set { 
                _dokumenti = value;
                OnPropertyChanged("Dokumenti");
            }
        }

        public string DokTitle
        {
            get { return _nazivDokumenta; }
            set {
                _nazivDokumenta = value;
                OnPropertyChanged("DokTitle");
            }
        }

        public decimal? Preostalo
        {
            get { return _preostalo; }
            set { 
                _preostalo = value;
                OnPropertyChanged("Preostalo");
                // ShowPreostalo is computed from _preostalo, so its name must be raised here too,
                // or a binding to it would keep its previous true or false.
                OnPropertyChanged("ShowPreostalo");
            }
        }

        public bool ShowPreostalo{
            get{return _preostalo.HasValue;}    
        }

        public decimal? SubPreostalo
        {
            get { return _subpreostalo; }
            set { 
                _subpreostalo = value;
                OnPropertyChanged("SubPreostalo");
                OnPropertyChanged("ShowSubPreostalo");
            }
        }

        public bool ShowSubPreostalo
        {
            get { return _subpreostalo.HasValue; }
        }

        public DateTime? PoslednjaPromenaLinija
        {
            get { return _poslednjaPromenaLinija; }
            set { 
                _poslednjaPromenaLinija = value;
                // Only the two derived names are raised, because both Vreme and Neaktivan read
                // these dates.
                OnPropertyChanged("Vreme");
                OnPropertyChanged("Neaktivan");
            }
        }

        public DateTime? PrvaPromenaLinija
        {
            get { return _prvaPromenaLinija; }
            set { 
                _prvaPromenaLinija = value;
                OnPropertyChanged("Vreme"); 
                OnPropertyChanged("Neaktivan"); 
            }
        }

        /// <summary>
        /// Depends on DateTime.Now, so its value grows with no setter call; ReloadVreme re-raises
        /// it on each quiet tick.
        /// </summary>
        public TimeSpan? Vreme
        {
            get 
            {
                // Never null despite the nullable type: with a first-change time of 10:00:00 and a
                // clock of 10:05:30 it gives 00:05:30, and with no time it gives a zero span.
                return _prvaPromenaLinija.HasValue ? DateTime.Now - _prvaPromenaLinija : new TimeSpan(0);
            }
        }

        public TimeSpan? Neaktivan
        {
            get 
            {
                // Same rule from the last change: last change 10:04:00 and clock 10:05:30 give
                // 00:01:30, and a missing time gives zero.
                return _poslednjaPromenaLinija.HasValue ? DateTime.Now - _poslednjaPromenaLinija : new TimeSpan(0);
            }
        }

        public SQLRowVersion LinijeV
        {
            get { return _linijeV; }
            set { _linijeV = value; }
        }

        
        public int? LinijeCount
        {
            get { return _linijeCount; }
            set { _linijeCount = value; }
        }


        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;


        #endregion

        #region INotifyPropertyChanged Helper methods

        /// <summary>
        /// Does nothing when no handler is attached; the name string must match a property name
        /// exactly, or bindings ignore it.
        /// </summary>
        protected void OnPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                var updnotify = new PropertyChangedEventArgs(propertyname);
                this.PropertyChanged(this, updnotify);
            }
        }

        #endregion

        /// <summary>
        /// Called by refreshData on ticks that found no change, so elapsed times on screen advance
        /// once per second without any reload.
        /// </summary>
        internal void ReloadVreme(){
            OnPropertyChanged("Vreme");
            OnPropertyChanged("Neaktivan");
        }
    }


    /// <summary>
    /// Document entry held in a worker's Dokumenti list. No setter here calls OnPropertyChanged, so
    /// editing an item already in a bound list does not update the view.
    /// </summary>
    public class PikerPristupDokumentu : INotifyPropertyChanged
    {
        #region Interna polja

        protected int? _dokLogID = null;
        protected int? _stModLogID = null;
        protected int? _dokID = null;
        protected DateTime? _vreme = null;
        protected SQLRowVersion _dpdV = null;
        protected int? _parentID = null;
        private string _brojDokumenta = null;
        private int? _idGrupeDokumenata = null;
        private string _brojGrupeDokumenata = null;

        #endregion

        #region Props

        public int? DokLogID
        {
            get { return _dokLogID; }
            set { _dokLogID = value; }
        }

        public int? stModLogID
        {
            get { return _stModLogID; }
            set { _stModLogID = value; }
        }

        public int? DokID
        {
            get { return _dokID; }
            set { _dokID = value; }
        }

        public DateTime? vreme
        {
            get { return _vreme; }
            set { _vreme = value; }
        }

        public SQLRowVersion DpdV
        {
            get { return _dpdV; }
            set { _dpdV = value; }
        }

        public int? parentID
        {
            get { return _parentID; }
            set { _parentID = value; }
        }

        public string BrojDokumenta
        {
            get
            {
                return _brojDokumenta;
            }
            set
            {
                _brojDokumenta = value;
            }
        }

        public int? IdGrupeDokumenata
        {
            get
            {
                return _idGrupeDokumenata;
            }
            set
            {
                _idGrupeDokumenata = value;
            }
        }

        public string BrojGrupeDokumenata
        {
            get
            {
                return _brojGrupeDokumenata;
            }
            set
            {
                _brojGrupeDokumenata = value;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region INotifyPropertyChanged Helpers


        protected void OnPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                var updnotify = new PropertyChangedEventArgs(propertyname);
                this.PropertyChanged(this, updnotify);
            }
        }
        #endregion
    }

    /// <summary>
    /// Base for worker-state managers: subclasses load rows and detect changes, while this class
    /// owns the timer, the tick gate, model setup and disposal.
    /// </summary>
    public abstract class RadniciStanjeManager : IDisposable
    {
        /// <summary>
        /// Defaults to undefined (0) until MetodSumiranja is set.
        /// </summary>
        public enum MODUS_SUMIRANJA { undefined = 0, komadi = 1, masa = 2, artikli = 3 }

        #region Spoljni property

        /// <summary>
        /// Raised from the timer's pool thread when refreshData finds changes, so handlers run off
        /// the UI thread and carry no data; they read ListaRadnika.
        /// </summary>
        public event EventHandler noviPodaci;

        private MODUS_SUMIRANJA _metodSumiranja = MODUS_SUMIRANJA.undefined;

        public MODUS_SUMIRANJA MetodSumiranja
        {
            get { return _metodSumiranja; }
            set { _metodSumiranja = value; }
        }

        /// <summary>
        /// Returns the single collection created in the constructor; there is no setter, so
        /// bindings keep one instance, which Dispose clears.
        /// </summary>
        public AsyncObservableCollection<RadnikData> ListaRadnika
        {
            get { return _listaRadnika; }
        }

        #endregion

        #region Interna polja

        /// <summary>
        /// Created signaled, meaning no refresh is running; it is reset while refreshData runs and
        /// set again in the finally block.
        /// </summary>
        protected ManualResetEvent _tickrun;
        /// <summary>
        /// Null until startRefresh and again after stopRefresh, so calling start after stop builds
        /// a new timer.
        /// </summary>
        protected System.Timers.Timer _tajmer = null;

        protected AsyncObservableCollection<RadnikData> _listaRadnika;
        protected bool disposing = false;

        #endregion

        #region Init

        public RadniciStanjeManager(){
            _listaRadnika = new AsyncObservableCollection<RadnikData>();
            _tickrun = new ManualResetEvent(true);
        }

        #endregion

        #region Refresh Mechanism

        public void startRefresh()
        {
            // The null check keeps a second call from attaching a second Elapsed handler; the
            // first tick comes one interval after Start and then repeats.
            if (_tajmer == null)
            {
                _tajmer = new System.Timers.Timer();
                _tajmer.Elapsed += new ElapsedEventHandler(_tajmer_Elapsed);
                _tajmer.Interval = 1000;
                _tajmer.Start();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on pool threads, so a refresh that runs longer than
        /// the 1000 ms interval would overlap the next tick. _tickrun gates this: a tick waits at
        /// most 10 ms for the previous run and is skipped if the gate is still closed. Passing the
        /// gate and closing it is one step under a lock, so two waiting ticks cannot both pass.
        /// </summary>
        protected void _tajmer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                bool prolaz;
                // Example: a refresh taking 2.5 s keeps the gate closed, so the ticks arriving
                // about 1 s and 2 s into it each wait 10 ms, fail and do nothing.
                lock (_tickrun) { prolaz = _tickrun.WaitOne(10); if (prolaz) _tickrun.Reset(); }
                if (prolaz)
                {
                    try
                    {
                        updateRun();
                    }
                    catch (Exception erun)
                    {
                        throw erun;
                    }
                    finally
                    {
                        // In finally so a failing refresh still reopens the gate; otherwise every
                        // later tick would be skipped and stopRefresh would wait its full 10 s.
                        _tickrun.Set();
                    }
                }
            }
            catch (Exception eex)
            {
                throw eex;
            }
        }

        protected void updateRun()
        {
            this.refreshData();
        }

        public void stopRefresh()
        {
            // Waits up to 10 s for a running tick, then stops the timer whether or not the wait
            // succeeded.
            _tickrun.WaitOne(10000);
            if (_tajmer != null)
            {
                _tajmer.Stop();
                // Unhooked before Dispose so the handler holds no reference to this manager
                // through the old timer.
                _tajmer.Elapsed -= _tajmer_Elapsed;
                _tajmer.Dispose();
                _tajmer = null;
            }
        }

        #endregion

        #region Data Refresh and Processing

        /// <summary>
        /// Full load with refreshOnly false. Lazy loading and proxies are off, so the overload must
        /// load related data explicitly; the model is disposed as soon as it returns.
        /// </summary>
        public virtual void LoadData()
        {
            using (var model = ModelFactory.getMSWModel())
            {
                model.Configuration.AutoDetectChangesEnabled = false;
                model.Configuration.LazyLoadingEnabled = false;
                model.Configuration.ProxyCreationEnabled = false;
                LoadData(model, false);
            }
        }

        public abstract void LoadData(MSWEntities model, bool refreshOnly = false);

        /// <summary>
        /// Runs the per-row line check for each row and ignores each bool result; a null or empty
        /// list does nothing.
        /// </summary>
        protected void loadAllLineStates(MSWEntities model)
        {
            if (_listaRadnika != null && _listaRadnika.Count > 0)
            {
                foreach (var pd in _listaRadnika)
                {
                    this.processLineChanges(pd, model);
                }
            }
        }

        #region Inheritorneed methods

        /// <summary>
        /// Subclass hooks; the two model-only checks return true when something changed, and that
        /// result decides in refreshData whether noviPodaci is raised.
        /// </summary>
        protected abstract void processDokChanges(RadnikData pd, MSWEntities model, bool refreshOnly = false);

        protected abstract bool processLineChanges(RadnikData pd, MSWEntities model);

        protected abstract bool processRadnikListChanges(MSWEntities model);

        protected abstract bool processLineChanges(MSWEntities model);

        #endregion

        public void refreshData()
        {
            using (var model = ModelFactory.getMSWModel())
            {
                model.Configuration.AutoDetectChangesEnabled = false;
                model.Configuration.LazyLoadingEnabled = false;
                model.Configuration.ProxyCreationEnabled = false;

                // Order matters: when the worker list reports a change, the line check is skipped
                // for that tick and noviPodaci is raised; lines are checked on a later tick.
                var checkresult = this.processRadnikListChanges(model);
                if (!checkresult)
                {
                    checkresult = this.processLineChanges(model);
                }
                
                
                if (checkresult)
                {
                    OnNoviPodaci();
                }
                else {
                    // No change found: only the elapsed-time properties are raised for each row,
                    // so durations keep moving on screen.
                    foreach (var data in this.ListaRadnika)
                    {
                        data.ReloadVreme();
                    }
                }
            }
        }

        
        #endregion

        #region Event invoke methods

        protected void OnNoviPodaci()
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // leave a null to invoke.
            var handler = noviPodaci;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #endregion

        public virtual void Dispose()
        {
            // The flag lets Dispose run only once. stopRefresh waits for a running tick and stops
            // the timer, and Dispose then waits up to 5 s for a tick that started meanwhile before
            // the list is cleared.
            if (!disposing)
            {
                disposing = true;
                stopRefresh();
                _tickrun.WaitOne(5000);
                _listaRadnika.Clear();                
                // Disposed last because stopRefresh and the wait above still use the handle; the
                // flag keeps a second Dispose call from touching it again.
                _tickrun.Dispose();
            }
        }
    }
}

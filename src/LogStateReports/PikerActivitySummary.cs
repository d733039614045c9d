/*
 * Loads the same per-document activity report as the checker summary, but from the picker stored
 * procedure. It also defines RadnikActivitySummaryData, the row type that both summaries fill.
 * LoadData resets the collection and its totals, then maps each returned row into a
 * RadnikActivitySummaryData. As it goes, it adds the row's quantity and mass to the running
 * totals. Once every row is added, it sums the per-row durations and collects the distinct user
 * names. Each row raises PropertyChanged when most of its properties are set, and it computes its
 * duration and module name on demand.
 */
namespace SolviTec.LogStateReports
{
    using System;
    using System.Linq;
    using DataFactories;

    /// <summary>
    /// Klasa koja definiše pikerevo izveštavanje o aktivnostima.
    /// </summary>
    public class PikerActivitySummary : RadnikActivitySummary
    {
        /// <summary>
        /// Podrazumevani konstruktor klase pikera.
        /// </summary>
        public PikerActivitySummary()
            : base()
        {
            
        }

        /// <summary>
        /// Funkcija koja puni našu listu gde će se nalaziti pikerev rezultat iz baze.
        /// </summary>
        public override void LoadData()
        {
            // The model is disposed when the using block ends, so every query result must be
            // consumed inside it, as the foreach below does.
            using (var mswmodel = ModelFactory.getMSWModel())
            {
                // Clearing first means repeated calls replace the report instead of appending to
                // it.
                Clear();

                BrojDokumenata = 0;
                UkupnaMasa = 0;
                this._ukupnoTrajanje = TimeSpan.Zero;

                mswmodel.Configuration.AutoDetectChangesEnabled = false;
                mswmodel.Configuration.LazyLoadingEnabled = false;
                mswmodel.Configuration.ProxyCreationEnabled = false;

                BrojDokumenata = 0;
                UkupnaMasa = 0;
                UkupnaKolicina = 0;

                // Punimo collection izvestaja na osnovu store-ovane procedure u bazi.
                var queryData = mswmodel.SELVARO_REP_SUM_Pikeri(
                                _filter_uID,
                                _filter_startDate,
                                _filter_endDate,
                                _logApModID
                                );

                // Enumerating the result runs the procedure once. BrojDokumenata counts rows, not
                // distinct DokID values, so a document returned twice is counted twice.
                foreach (var data in queryData)
                {
                    // Missing vrednost or ukupnaMasa become 0, so the totals stay defined.
                    // MinVreme and MaxVreme are copied as they are, and a missing one makes that
                    // row's Trajanje zero.
                    RadnikActivitySummaryData dataToAdd = new RadnikActivitySummaryData
                    {
                        DokID = data.dokID.Value,
                        LogApModID = data.logApModID,
                        MaxVersion = data.maxversion,
                        MinVreme = data.minvreme,
                        MaxVreme = data.maxvreme,
                        UID = data.uID,
                        UName = data.uName,
                        Dokument = data.dokument,
                        Kolicina = data.vrednost ?? 0,
                        Masa = data.ukupnaMasa ?? 0
                    };

                    BrojDokumenata += 1;
                    UkupnaKolicina += dataToAdd.Kolicina;
                    UkupnaMasa += dataToAdd.Masa;
                    Add(dataToAdd);
                }

                // Durations are summed as fractional minutes and turned back into a TimeSpan. For
                // example, rows of 1 h 15 min and 45 min give 75 + 45 = 120, which is a 2-hour
                // total.
                var time = this.Sum(i => i.Trajanje.TotalMinutes);
                UkupnoTrajanje = TimeSpan.FromMinutes(time);
                // Users are collected from the rows actually loaded, in first-seen order, with
                // duplicates removed by exact string comparison.
                Korisnici = this.Select(i => i.UName).Distinct().ToArray();
            }
        }
    }

    /// <summary>
    /// Klasa koja objedinjuje podatke o aktivnosti radnika na jednom dokumentu.
    /// </summary>
    public class RadnikActivitySummaryData : System.ComponentModel.INotifyPropertyChanged
    {
        private Int16 _uID;
        private String _uName;
        private Int32 _dokID;
        private String _dokument;
        private DateTime? _minVreme;
        private DateTime? _maxVreme;
        /// <summary>
        /// Holds the row version as returned by the procedure. This class only stores and exposes
        /// it.
        /// </summary>
        private SQLRowVersion _maxVersion;
        private decimal _kolicina;
        private decimal _masa;
        private Int16 _logApModID;

        /// <summary>
        /// ID operatera.
        /// </summary>
        public short UID
        {
            get { return _uID; }
            set
            {
                _uID = value;

                OnPropertyChange("UID");
            }
        }

        /// <summary>
        /// Ime korisnika.
        /// </summary>
        public String UName
        {
            get { return _uName; }
            set
            {
                _uName = value;

                OnPropertyChange("UName");
            }
        }

        /// <summary>
        /// ID dokumenta
        /// </summary>
        public int DokID
        {
            get { return _dokID; }
            set
            {
                _dokID = value;

                OnPropertyChange("DokID");
            }
        }

        /// <summary>
        /// Stvarni dokument
        /// </summary>
        public String Dokument
        {
            get { return _dokument; }
            set
            {
                _dokument = value;

                OnPropertyChange("Dokument");
            }
        }

        /// <summary>
        /// Najmanje vreme timestampa za jedan log admin>worker.
        /// </summary>
        public DateTime? MinVreme
        {
            get { return _minVreme; }
            set
            {
                _minVreme = value;

                OnPropertyChange("MinVreme");

                // Trajanje has no setter and is computed from both timestamps, so a change to
                // either one also announces Trajanje. That lets bound views refresh the duration.
                OnPropertyChange("Trajanje");
            }
        }

        /// <summary>
        /// Najveće vreme timestampa za jedan log admin>worker.
        /// </summary>
        public DateTime? MaxVreme
        {
            get { return _maxVreme; }
            set
            {
                _maxVreme = value;

                OnPropertyChange("MaxVreme");

                OnPropertyChange("Trajanje");
            }
        }

        /// <summary>
        /// Najveća verzija log-a.
        /// </summary>
        public SQLRowVersion MaxVersion
        {
            get { return _maxVersion; }
            set
            {
                _maxVersion = value;

                OnPropertyChange("MaxVersion");
            }
        }

        /// <summary>
        /// Količina ovog pojedinačnog izveštaja.
        /// </summary>
        public decimal Kolicina
        {
            get { return _kolicina; }
            set
            {
                _kolicina = value;

                OnPropertyChange("Kolicina");
            }
        }

        /// <summary>
        /// Masa ovog pojedinačnog izveštaja.
        /// </summary>
        public decimal Masa
        {
            get { return _masa; }
            set
            {
                _masa = value;

                OnPropertyChange("Masa");
            }
        }

        /// <summary>
        /// Izračunava koliko je vremena potrošeno na ovu operaciju.
        /// </summary>
        public TimeSpan Trajanje
        {
            get
            {
                // Only when both timestamps exist is a span returned. For example, 08:00 to 08:20
                // gives 20 minutes. The span is negative if MaxVreme is earlier than MinVreme.
                if (this._maxVreme.HasValue && this._minVreme.HasValue)
                {
                    return (this._maxVreme.Value - this._minVreme.Value);
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// ID modula.
        /// </summary>
        public short LogApModID
        {
            get { return _logApModID; }
            set
            {
                // Unlike the other setters, this one raises no PropertyChanged. Neither LogApModID
                // nor the NazivModula derived from it announces a change.
                _logApModID = value;
            }
        }

        /// <summary>
        /// Ime zadatog modula
        /// </summary>
        public string NazivModula
        {
            get 
            {
                string retVal = "";
                try
                {
                    // The module ID is converted to DnevnikTipoviModula.TIPOVIMODULA and its text
                    // is returned. If the conversion or ToString throws, the empty string set
                    // above is returned instead.
                    retVal = ((DnevnikTipoviModula.TIPOVIMODULA)_logApModID).ToString();
                }
                catch (Exception)
                {
                }
                return retVal;
            }
        }

        /// <summary>
        /// Događaj koji signalizira promenu vrednosti nekog svojstva.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Implementacija ovog događaja.
        /// </summary>
        /// <param name="propertyName">Ime POJEDINAČNOG svojstva koje je izmenjeno.</param>
        public void OnPropertyChange(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                System.ComponentModel.PropertyChangedEventArgs e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
    }
}

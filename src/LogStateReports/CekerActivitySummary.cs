/*
 * Builds a per-document activity report for one worker role. It does this by running a stored
 * procedure over the user, date-range and module filters held by the RadnikActivitySummary base
 * collection. LoadData first clears the collection and its totals. It then adds one
 * RadnikActivitySummaryData item per returned row while summing document count, quantity and mass.
 * Finally it derives the total duration and the distinct user names from the items it added.
 */
namespace SolviTec.LogStateReports
{
    using System;
    using System.Linq;
    using DataFactories;

    /// <summary>
    /// Klasa koja definiše čekerovo izveštavanje o aktivnostima.
    /// </summary>
    public class CekerActivitySummary : RadnikActivitySummary
    {
        /// <summary>
        /// Podrazumevani konstruktor klase čekera.
        /// </summary>
        public CekerActivitySummary()
            : base()
        {
            
        }

        /// <summary>
        /// Funkcija koja puni našu listu gde će se nalaziti čekerov rezultat iz baze.
        /// </summary>
        public override void LoadData()
        {
            using (var mswmodel = ModelFactory.getMSWModel())
            {
                Clear();

                BrojDokumenata = 0;
                UkupnaMasa = 0;
                this._ukupnoTrajanje = TimeSpan.Zero;

                // Change tracking, lazy loading and proxies are switched off because the rows are
                // only read and copied into new objects.
                mswmodel.Configuration.AutoDetectChangesEnabled = false;
                mswmodel.Configuration.LazyLoadingEnabled = false;
                mswmodel.Configuration.ProxyCreationEnabled = false;

                BrojDokumenata = 0;
                UkupnaMasa = 0;
                UkupnaKolicina = 0;

                // Punimo collection izvestaja na osnovu store-ovane procedure u bazi.
                var queryData = mswmodel.SELVARO_REP_SUM_Cekeri(
                                _filter_uID,
                                _filter_startDate,
                                _filter_endDate,
                                _logApModID
                                );

                foreach (var data in queryData)
                {
                    // Missing vrednost or ukupnaMasa become 0, so the running sums below never
                    // receive a null.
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

                // Each item's Trajanje is MaxVreme minus MinVreme, or zero when either is missing.
                // Summing in minutes works like this: rows lasting 90 s and 30 s give 1.5 + 0.5 =
                // 2, which becomes a 2-minute total.
                var time = this.Sum(i =>  i.Trajanje.TotalMinutes);
                UkupnoTrajanje = TimeSpan.FromMinutes(time);
                Korisnici = this.Select(i => i.UName).Distinct().ToArray();
            }
        }
    }
}

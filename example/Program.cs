/*
 * Runs one receiving-station session from start to finish against the library. It loads settings,
 * registers and signs in the station, logs in a worker and enters the receiving module. It then
 * loads a delivery, scans two barcodes into it, lists what is still missing and closes the
 * receipts. Sign-out runs in the reverse order of sign-in, with the module first and the station
 * last. The process returns 0 whatever each step reported.
 */
using System;
using System.Linq;
using SolviTec;
using SolviTec.AAA;
using SolviTec.CrossReference;
using SolviTec.Prijem;
using SolviTec.Retdata;

namespace MSW.Example
{
    /// <summary>
    /// A receiving station's part, done once the way a station app uses the library. The
    /// database address and login come from the environment (see run-example.sh).
    /// </summary>
    class Program
    {
        static int Main()
        {
            Preferences.loadDefaults();
            // These are assigned after loadDefaults, so the environment values are the ones later
            // calls read. GetEnvironmentVariable yields null for a variable that is not set.
            Preferences.dBaddr = Environment.GetEnvironmentVariable("MSW_DB_ADDR");
            Preferences.dBname = Environment.GetEnvironmentVariable("MSW_DB_NAME");
            Preferences.dBuser = Environment.GetEnvironmentVariable("MSW_DB_USER");
            Preferences.dBpass = Environment.GetEnvironmentVariable("MSW_DB_PASS");

            Console.WriteLine("Register station:   " + Authorization.TryRegisterStation("Prijem 1", 1));
            Console.WriteLine("Sign station in:    " + Authorization.TryAuthorizeStation(1)
                + " (stnID " + AppCredentials.stationID + ", " + AppCredentials.stationName + ")");
            Console.WriteLine("Worker login:       " + Authorization.TryLogin("magacioner", "lozinka", 1)
                + " (" + Authorization.credentials?.username + ")");
            Console.WriteLine("Receiving module:   " + Authorization.TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA.Prijem));

            AktivniPrijemi prijemi = new AktivniPrijemi();
            Console.WriteLine("Load delivery:      " + string.Join(", ", prijemi.loadOrders("ISP-2026-0042"))
                + " (" + prijemi.Linije.Count + " lines)");

            using (PrijemiACR barkodovi = new PrijemiACR())
            {
                // The cache is filled only from the receipt IDs that loadOrders made active, so it
                // has to come after loadOrders. A barcode that is not on those receipts comes back
                // as null in the loop below.
                barkodovi.loadBarcodeCache(prijemi.getAktivneIDovePrijema().ToArray());
                foreach (string barkod in new[] { "8600123400017", "8600999999994" })
                {
                    int? artID = barkodovi.getArtikalID(barkod);
                    if (artID == null)
                    {
                        Console.WriteLine("Scan " + barkod + ": not on the loaded receipts");
                        continue;
                    }
                    // Value is safe here because the null case was skipped just above.
                    Rezultat r = prijemi.ubaciArtikal(artID.Value);
                    Console.WriteLine("Scan " + barkod + ": " + r.status + ", " + r.poruka + " (" + r.kolicina + ")");
                }
            }

            // The fallback to an empty sequence keeps the loop from throwing when
            // listaNedostajucih returns null.
            foreach (MSW_VW_PrijemiKomplet n in prijemi.listaNedostajucih() ?? Enumerable.Empty<MSW_VW_PrijemiKomplet>())
                Console.WriteLine("Missing:            " + n.brojPrijema + " " + n.artikal + " " + n.opis + ": " + n.nedostaje + " " + n.sifraJM);

            prijemi.zakljuciListe();
            // Status is read after zakljuciListe and before Dispose, so it shows the state that
            // the closing step left.
            Console.WriteLine("Close receipts:     " + string.Join(", ", prijemi.Prijemi.Values.Select(p => p.brojPrijema + " status " + p.stID)));
            prijemi.Dispose();

            Console.WriteLine("Close module:       " + Authorization.TryDeAuthModule());
            Console.WriteLine("Worker logout:      " + Authorization.TryLogout());
            Console.WriteLine("Sign station out:   " + Authorization.TryDeauthorizeStation());
            return 0;
        }
    }
}

/*
 * Builds the two put-away views of AktivnaUlaganja from this.model: pribaviListuUlaganja turns
 * qualifying receipts into one UlaganjeAgregat per supplier delivery, each with per-line totals,
 * and pribaviListuLinijaZaStanicu lists the task lines of the current delivery, _trenutnoUlaganje.
 * Both read receipt lines through linijePrijema, which loads them with their article and task
 * lines, and copy the fields they share through popuniLiniju. pribaviListuLinijaZaStanicu reads
 * only _trenutnoUlaganje and the model, so the current delivery has to be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;

namespace SolviTec.Ulaganje
{
    public partial class AktivnaUlaganja
    {
        /// <summary>
        /// Rebuilds the list of deliveries in put-away on a fresh context: closed receipts (stID 4
        /// or more) whose put-away is not confirmed yet (zstID empty or below 4), one UlaganjeAgregat
        /// per supplier delivery with the line aggregates of its receipts. The same list instance is
        /// refilled.
        /// </summary>
        private void pribaviListuUlaganja()
        {
            cleanupData();
            // ToList runs the join once; the order by priDobID then prID carries into the groups
            // below, since GroupBy keeps source order, so with receipts prID 15 and 12 of delivery
            // 7 the group lists 12 first and clanovi[0] is receipt 12.
            var prijemi = (from ph in this.model.PrijemiHederi
                           join ps in this.model.PrijemiSignalling on ph.prID equals ps.prID
                           where ph.priDobID != null && ps.stID >= (byte)StatusiEnum.ESTATPRI.Zatvoren && (ps.zstID == null || ps.zstID < (byte)StatusiEnum.ESTATZAD.Potvrđen)
                           orderby ph.priDobID, ps.prID
                           select new { ph, ps, pd = ph.PrijemiIsporukeDob }).ToList();

            this.listaUlaganja.Clear();
            foreach (var grp in prijemi.GroupBy(i => i.pd.priDobID))
            {
                var clanovi = grp.Select(i => new PrijemAgregat() { pridob = i.pd, prijem = i.ps, heder = i.ph }).ToList();
                // Every group holds at least one row, so clanovi[0] exists; its heder gives
                // brojIsporukeDob and its pridob the time used for the whole delivery.
                UlaganjeAgregat ul = new UlaganjeAgregat(grp.Key, clanovi[0].heder.brojIsporukeDob, clanovi);
                ul.VremeIspDob = clanovi[0].pridob.vreme;
                ul.AgregatiLinija = new BindingList<UlaganjeLinijaAgregat>();
                // Receipt lines come in prID then brReda order, so the line aggregates follow
                // receipt and line number across all receipts of the delivery.
                foreach (PrijemiRazmena pra in linijePrijema(ul))
                {
                    UlaganjeLinijaAgregat la = new UlaganjeLinijaAgregat();
                    popuniLiniju(la, pra);
                    la.sifraJM = pra.JediniceMere.sifraJM;
                    la.potrebno = pra.potrebno;
                    la.primljeno = pra.primljeno;
                    // Plain differences, not clamped at zero: potrebno 10 with primljeno 12 gives
                    // neprimljeno -2, and more put away than received gives a negative neulozeno.
                    la.neprimljeno = pra.potrebno - pra.primljeno;
                    // A sum over no task lines gives 0, so a line not yet put away has neulozeno
                    // equal to primljeno.
                    la.ulozeno = pra.PrijemiZadaciLinije.Sum(z => z.kolicina);
                    la.neulozeno = pra.primljeno - la.ulozeno;
                    la.netoMasa = pra.Artikli.netoMasa;
                    // Distinct values: task lines at A1, A1 and B2 give adreseUL [A1, B2] and
                    // ukupnoAdresaUL 2.
                    la.adreseUL = pra.PrijemiZadaciLinije.Select(z => z.adrpolice).Distinct().ToList();
                    la.ukupnoAdresaUL = la.adreseUL.Count();
                    // Task lines with no station are skipped here but still count in ulozeno and
                    // adreseUL.
                    la.stanice = pra.PrijemiZadaciLinije.Where(z => z.stnID != null).Select(z => z.stnID.Value).Distinct().ToList();
                    la.ukupnoStanica = la.stanice.Count();
                    ul.AgregatiLinija.Add(la);
                }
                ul.brojLinija = ul.AgregatiLinija.Count;
                this.listaUlaganja.Add(ul);
            }
        }

        /// <summary>
        /// The put-away task lines of the current delivery, for one station or, with null, for all
        /// stations. Returns null when no delivery is current.
        /// </summary>
        public BindingList<UlaganjeLinija> pribaviListuLinijaZaStanicu(short? stnID)
        {
            // Null, not an empty list, tells the caller that no delivery is current or the model
            // is not set; an empty list means the delivery has no matching task lines.
            BindingList<UlaganjeLinija> retval = null;
            if (this._trenutnoUlaganje != null && this.model != null)
            {
                retval = new BindingList<UlaganjeLinija>();
                foreach (PrijemiRazmena pra in linijePrijema(this._trenutnoUlaganje))
                {
                    // The vreme order holds only within each receipt line; the outer loop keeps
                    // prID then brReda order, so the whole list is not sorted by time.
                    foreach (PrijemiZadaciLinije z in pra.PrijemiZadaciLinije.Where(z => stnID == null || z.stnID == stnID).OrderBy(z => z.vreme))
                    {
                        UlaganjeLinija l = new UlaganjeLinija();
                        popuniLiniju(l, pra);
                        l.przaID = z.przaID;
                        l.stnID = z.stnID;
                        // A task line with no station gives a null stationName instead of
                        // throwing.
                        l.stationName = z.Stanice?.nazivStanice;
                        l.adrpoliceUl = z.adrpolice;
                        l.ulozeno = z.kolicina;
                        l.vremeUl = z.vreme;
                        l.ZVersion = z.version;
                        retval.Add(l);
                    }
                }
            }
            return retval;
        }

        private List<PrijemiRazmena> linijePrijema(UlaganjeAgregat ul)
        {
            int[] prIDs = ul.Select(i => i.prijem.prID).ToArray();
            // Contains on the prIDs array filters to all receipts of the delivery in one query,
            // and the Include calls load Artikli and PrijemiZadaciLinije with the lines, which
            // both callers read for every line.
            return this.model.PrijemiRazmena.Include(pra => pra.Artikli).Include(pra => pra.PrijemiZadaciLinije)
                .Where(pra => prIDs.Contains(pra.prID)).OrderBy(pra => pra.prID).ThenBy(pra => pra.brReda).ToList();
        }

        /// <summary>
        /// UlaganjeLinijaAgregat is passed here too, so only fields both kinds of line share are
        /// copied; LVersion is the receipt line's version, while pribaviListuLinijaZaStanicu sets
        /// ZVersion from the task line.
        /// </summary>
        private static void popuniLiniju(UlaganjeLinija l, PrijemiRazmena pra)
        {
            l.prID = pra.prID;
            l.praID = pra.praID;
            l.brReda = pra.brReda;
            l.brojPrijema = pra.PrijemiSignalling.brojPrijema;
            l.artID = pra.artID;
            l.jmID = pra.jmID;
            l.artikal = pra.Artikli.opis;
            l.artikalno = pra.Artikli.artikal;
            l.adrpolice1 = pra.Artikli.adrpolice;
            l.adrpolice2 = pra.Artikli.adrpolice2;
            l.faktorp = pra.Artikli.faktorp;
            l.LVersion = pra.version;
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SolviTec.Zadaci
{
    public partial class AktivniZadaci
    {
        /// <summary>
        /// Rebuilds the order list: one aggregate, as pribaviPorudzbinu builds it, for every order
        /// in status 2 or 3 that has lines to pick, with the posting group of its header. The same
        /// list instance is refilled.
        /// </summary>
        public BindingList<PorudzbineZadaciAgregat> pribaviListuPorudzbina()
        {
            List<PorudzbineZadaciAgregat> lista = agregatiPorudzbina(model.PorudzbineRazmena).ToList();
            int[] pIDs = lista.Select(pz => pz.porudzbina.pID).ToArray();
            Dictionary<int, string> grupe = model.PorudzbineHederi.Where(h => pIDs.Contains(h.pID)).ToDictionary(h => h.pID, h => h.grupaknj);

            currentList.Clear();
            foreach (PorudzbineZadaciAgregat pz in lista.OrderBy(pz => pz.porudzbina.pID))
            {
                string grupa;
                if (grupe.TryGetValue(pz.porudzbina.pID, out grupa))
                    pz.grupa = grupa;
                currentList.Add(pz);
            }
            return currentList;
        }

        /// <summary>
        /// One aggregate per order of the given lines, counting only lines with trazeno > 0 of
        /// orders in status 2 or 3.
        /// </summary>
        private static IQueryable<PorudzbineZadaciAgregat> agregatiPorudzbina(IQueryable<PorudzbineRazmena> linije)
        {
            return from pr in linije
                   where pr.trazeno > 0 && (pr.PorudzbineSignalling.stID > (byte)StatusiEnum.ESTATPOR.Nov && pr.PorudzbineSignalling.stID < (byte)StatusiEnum.ESTATPOR.Zatvoren)
                   group pr by pr.pID into grpp
                   select new PorudzbineZadaciAgregat
                   {
                       porudzbina = grpp.FirstOrDefault().PorudzbineSignalling,
                       minStatus = grpp.Min(i => i.PorudzbineZadaciLinije.zstID),
                       maxStatus = grpp.Max(i => i.PorudzbineZadaciLinije.zstID),
                       minZversion = grpp.Min(i => i.PorudzbineZadaciLinije.version),
                       maxZversion = grpp.Max(i => i.PorudzbineZadaciLinije.version),
                       imaZadataka = grpp.Any(i => i.PorudzbineZadaciLinije != null),
                       imaNedodeljenih = grpp.Any(i => i.PorudzbineZadaciLinije == null),
                       linija = grpp.Count(),
                       pikova = grpp.Sum(i => (Math.Ceiling((decimal)i.trazeno / (decimal)i.Artikli.faktorp))),
                       ukMasa = grpp.Sum(i => i.Artikli.netoMasa * i.trazeno)
                   };
        }
    }
}

using System;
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
            int[] pIDs = model.PorudzbineSignalling
                .Where(ps => ps.stID > 1 && ps.stID < 4 && ps.PorudzbineRazmena.Any(pr => pr.trazeno > 0))
                .OrderBy(ps => ps.pID)
                .Select(ps => ps.pID)
                .ToArray();

            currentList.Clear();
            foreach (int pid in pIDs)
            {
                PorudzbineZadaciAgregat pz = pribaviPorudzbinu(pid);
                if (pz != null)
                {
                    pz.grupa = model.PorudzbineHederi.Find(pid)?.grupaknj;
                    currentList.Add(pz);
                }
            }
            return currentList;
        }
    }
}

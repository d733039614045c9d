using System;
using System.Linq;

namespace SolviTec.Popis
{
    public partial class AktivniPopisi
    {
        /// <summary>
        /// Rebuilds the list of active counts (stID below 4) on a fresh context, one aggregate per
        /// count with the same figures pribaviPopis gives. The same list instance is refilled.
        /// </summary>
        private void pribaviListuPopisa()
        {
            try
            {
                cleanupData();
                var pops = from pr in model.Popisi
                           where pr.stID < 4
                           orderby pr.popID
                           select new PopisiAgregat()
                           {
                               popis = pr,
                               brojLinijaPopisa = pr.PopisiLinijeZadaci.Count,
                               maxZversion = pr.PopisiLinijeZadaci.Max(i => i.version),
                               minZversion = pr.PopisiLinijeZadaci.Min(i => i.version),
                               maxZstatus = pr.PopisiLinijeZadaci.Max(i => i.zstID),
                               minZstatus = pr.PopisiLinijeZadaci.Min(i => i.zstID)
                           };
                listaPopisa.Clear();
                foreach (PopisiAgregat pa in pops.ToList())
                    listaPopisa.Add(pa);
            }
            catch (Exception x)
            {
                throw new Exception("Došlo je do greške prilikom pribavljanja dokumenata.", x);
            }
        }
    }
}

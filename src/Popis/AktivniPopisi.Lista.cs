using System;
using System.Linq;

namespace SolviTec.Popis
{
    public partial class AktivniPopisi
    {
        /// <summary>
        /// Rebuilds the list of active counts (stID below 4) on a fresh context, one aggregate per
        /// count as pribaviPopis builds it. The same list instance is refilled.
        /// </summary>
        private void pribaviListuPopisa()
        {
            try
            {
                cleanupData();
                var pops = agregatiPopisa(model.Popisi.Where(pr => pr.stID < (byte)StatusiEnum.ESTAPOP.Zatvoren).OrderBy(pr => pr.popID));
                listaPopisa.Clear();
                foreach (PopisiAgregat pa in pops.ToList())
                    listaPopisa.Add(pa);
            }
            catch (Exception x)
            {
                throw new Exception("Došlo je do greške prilikom pribavljanja dokumenata.", x);
            }
        }

        /// <summary>
        /// Each count with its number of task lines and the lowest and highest version and zstID
        /// among them.
        /// </summary>
        private static IQueryable<PopisiAgregat> agregatiPopisa(IQueryable<Popisi> popisi)
        {
            return from pr in popisi
                   select new PopisiAgregat()
                   {
                       popis = pr,
                       brojLinijaPopisa = pr.PopisiLinijeZadaci.Count,
                       maxZversion = pr.PopisiLinijeZadaci.Max(i => i.version),
                       minZversion = pr.PopisiLinijeZadaci.Min(i => i.version),
                       maxZstatus = pr.PopisiLinijeZadaci.Max(i => i.zstID),
                       minZstatus = pr.PopisiLinijeZadaci.Min(i => i.zstID)
                   };
        }
    }
}

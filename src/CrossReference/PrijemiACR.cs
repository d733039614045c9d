/*
 * Replaces the cache content with every barcode of the articles linked to the given prIDs in
 * PrijemiRazmena, holding the base class's event while it loads.
 */
using SolviTec.DataFactories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SolviTec.CrossReference
{
    public class PrijemiACR : ActiveCrossReference
    {
        public PrijemiACR() : base() { }

        /// <summary>
        /// There is no Distinct here. When the same article appears on several rows, its barcodes
        /// repeat, and TryAdd keeps only the first entry per barcode text. An empty prIDs array
        /// leaves the cache empty. On failure the cache is cleared before the exception is wrapped,
        /// so a failed load does not leave a partial cache behind.
        /// </summary>
        public override void loadBarcodeCache(int[] prIDs)
        {
            try
            {
                aer.WaitOne();

                barkodovi.Clear();

                using (MSWEntities ctx = ModelFactory.getMSWModel())
                {
                    ctx.Configuration.AutoDetectChangesEnabled = false;
                    ctx.Configuration.LazyLoadingEnabled = true;

                    var barkody = from pra in ctx.PrijemiRazmena
                                  where prIDs.Contains(pra.prID)
                                  join bkod in ctx.BarKodovi on pra.artID equals bkod.artID
                                  select bkod;
                    foreach (var bar in barkody)
                    {
                        barkodovi.TryAdd(bar.barkod, new BarcodeCrossRef(bar));
                    }
				}
            }
            catch (Exception e)
            {
                if (barkodovi != null)
                {
                    barkodovi.Clear();
                }
                throw new Exception("Lista barkodova nije pribavljena.", e);
            }
            finally
            {
                aer.Set();
            }
        }
    }
}

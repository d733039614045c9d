/*
 * Replaces the cache content with every barcode of the articles linked to the given pIDs in
 * PorudzbineRazmena, holding the base class's event while it loads.
 */
using SolviTec.DataFactories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SolviTec.CrossReference
{
    public class PorudzbineACR : ActiveCrossReference
    {
        public PorudzbineACR() { }

        /// <summary>
        /// An article on several rows would otherwise return its barcodes more than once, so
        /// Distinct removes the repeated entities. TryAdd keeps the first entry if two rows share
        /// barcode text. An empty pIDs array matches nothing and leaves the cache empty. On failure
        /// the cache is cleared before the exception is wrapped, so a failed load leaves it empty
        /// rather than partly filled.
        /// </summary>
        public override void loadBarcodeCache(int[] pIDs)
        {
            try
            {
                aer.WaitOne();

                barkodovi.Clear();

                using (MSWEntities ctx = ModelFactory.getMSWModel())
                {
                    ctx.Configuration.AutoDetectChangesEnabled = false;
                    ctx.Configuration.LazyLoadingEnabled = true;

                    var barkody = (from por in ctx.PorudzbineRazmena
                                   join bkod in ctx.BarKodovi on por.artID equals bkod.artID
                                   where pIDs.Contains(por.pID)
                                   select bkod).Distinct();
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

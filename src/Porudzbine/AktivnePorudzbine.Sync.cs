/*
 * Turns a batch of numbers into activated PorudzbineSignalling rows and loads their lines into the
 * in-memory lists. aer.WaitOne at entry and aer.Set in finally bracket the whole body, so the
 * signal is given back even when a step throws. Status changes are saved first; the lines are then
 * built from the tracked entities and a single basket query.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;

using SolviTec.AAA;

namespace SolviTec.Porudzbine
{
    public partial class AktivnePorudzbine
    {
        /// <summary>
        /// Activates the open orders (status 1 to 3) with the given numbers: status ISPISANA and an
        /// access log entry under the worker's module log each. Their lines, with article, unit and
        /// baskets, are added to Linije and to the paID lookup. Returns the numbers loaded.
        /// </summary>
        public string[] syncOrders(string[] keys)
        {
            aer.WaitOne();
            List<string> retVal = new List<string>();
            try
            {
                // A null or empty keys array skips all work, saves nothing and returns an empty
                // array.
                if (keys != null && keys.Length > 0)
                {
                    // Only rows whose stID lies from Nov up to but not including Zatvoren are
                    // taken, so unknown or closed numbers are left out without error. ToList fixes
                    // the set, so the second loop sees the same rows after their stID has changed.
                    List<PorudzbineSignalling> nove = model.PorudzbineSignalling
                        .Where(ps => keys.Contains(ps.brojPorudzbine) && ps.stID >= (byte)StatusiEnum.ESTATPOR.Nov && ps.stID < (byte)StatusiEnum.ESTATPOR.Zatvoren)
                        .ToList();

                    foreach (PorudzbineSignalling ps in nove)
                    {
                        // A fresh output parameter for each row receives the dokLogID that the
                        // procedure returns.
                        ObjectParameter dokLogIDRetVal = new ObjectParameter("dokLogID", typeof(int));

                        ps.stID = (int)PorudzbineSignalling.STATUSILISTE.ISPISANA;
                        model.MSW_P_ZavediPristupDokumentuAktivaciju(Authorization.credentials.stmodLogID, ps.pID, dokLogIDRetVal);
                        // When the output comes back as DBNull, dokLogID keeps its earlier value
                        // instead of failing the cast.
                        if (dokLogIDRetVal.Value != DBNull.Value)
                        {
                            ps.dokLogID = (int)dokLogIDRetVal.Value;
                        }
                        // When porudzbine already holds this pID, its entry stays as it is, but
                        // the number is still added to the returned list.
                        if (!porudzbine.ContainsKey(ps.pID)) porudzbine.Add(ps.pID, ps);
                        retVal.Add(ps.brojPorudzbine);
                    }
                    // A single SaveChanges writes every stID and dokLogID change together, after
                    // all procedure calls.
                    model.SaveChanges();

                    // The paID index is created only once and then reused, so lines from earlier
                    // calls remain in it.
                    if (allLinesDict == null) allLinesDict = new Dictionary<int, LinijaPorudzbineKomplet>();
                    int[] pIDs = nove.Select(ps => ps.pID).ToArray();
                    // Baskets for every line of the new rows come from one joined query, grouped
                    // by paID. For a line with no baskets the lookup yields an empty sequence, not
                    // null.
                    ILookup<int, PorudzbineZadaciLinijeKorpe> korpe = (from k in model.PorudzbineZadaciLinijeKorpe
                                                                       join pr in model.PorudzbineRazmena on k.paID equals pr.paID
                                                                       where pIDs.Contains(pr.pID)
                                                                       select k).ToLookup(k => k.paID);
                    foreach (PorudzbineSignalling ps in nove)
                    {
                        // Lines are added in brReda order within each row.
                        foreach (PorudzbineRazmena pr in ps.PorudzbineRazmena.OrderBy(i => i.brReda))
                        {
                            LinijaPorudzbineKomplet lpk = new LinijaPorudzbineKomplet()
                            {
                                porudzbinaSig = ps,
                                porudzbinaRed = pr,
                                artikal = pr.Artikli,
                                jedm = pr.JediniceMere,
                                PZKorpe = korpe[pr.paID].ToList()
                            };
                            allLines.Add(lpk);
                            // Assigning through the indexer overwrites an earlier entry for the
                            // same paID, where Add would throw.
                            allLinesDict[pr.paID] = lpk;
                        }
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
            // Holds only the numbers that were activated, which can be fewer than keys.
            return retVal.ToArray();
        }
    }
}

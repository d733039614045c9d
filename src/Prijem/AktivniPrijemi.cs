/*
 * Keeps the goods receipts that a workstation has open, their flattened lines and an optional
 * loaded pallet, and records received quantities against them through one Entity Framework
 * context. syncOrders or loadOrders activates the open receipts of a supplier delivery number and
 * builds the line list. ubaciArtikal and its by-number variant add a scanned quantity to the first
 * line with room, while azurirajArtikal adds a signed amount to one chosen line. When the delivery
 * has pallets, quantity changes need a loaded pallet and add a deduction row for it. Saves retry a
 * few times on optimistic concurrency conflicts, changes are logged through stored procedures, and
 * closeOrders or zakljuciListe end the session by suspending or closing the receipts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading;
using BasicUtils;
using SolviTec.AAA;
using SolviTec.DataFactories;
using SolviTec.Retdata;

namespace SolviTec.Prijem
{
    public class AktivniPrijemi
    {
        /// <summary>
        /// Created signaled, this serves as a lock: the methods that use it call WaitOne on entry
        /// and Set in a finally block. It is not reentrant, so a method holding it must not call
        /// another method that waits on it; ubaciArtikalByArtNo and loadOrders call locked methods
        /// one after another, never nested.
        /// </summary>
        AutoResetEvent aer;
        /// <summary>
        /// The single context for all loads and saves; closeOrders disposes it and creates a new
        /// one, so entities loaded before that are no longer tracked by the current context.
        /// </summary>
        MSWEntities model;
        /// <summary>
        /// Active receipts keyed by prID; syncOrders adds to it without clearing it, and
        /// closeOrders drains it.
        /// </summary>
        Dictionary<int, PrijemiSignalling> prijemi;
        public Dictionary<int, PrijemiSignalling> Prijemi { get => prijemi; }
        /// <summary>
        /// The loaded pallet or null; ucitajPaletu refuses a second pallet until zatvoriPaletu
        /// clears this.
        /// </summary>
        public Palete Paleta { get; set; }
        /// <summary>
        /// Articles of the loaded pallet keyed by artID, which UpdatePaleta uses to find the pallet
        /// row for a line's article.
        /// </summary>
        public Dictionary<int, PaleteArtikli> PaleteArtikli { get; set; }
        /// <summary>
        /// Set by syncOrders from whether any pallet exists for the delivery's priDobID; while true
        /// and no pallet is loaded, quantity changes return potrebnoAktiviratiPaletu instead of
        /// saving.
        /// </summary>
        public bool postojePalete { get; set; }

        public BindingList<PrijemKomplet> Linije { get => allLines; }
        /// <summary>
        /// Every line of every active receipt, rebuilt by syncOrders after its save and cleared by
        /// closeOrders; as a BindingList it reports the rebuild to bound controls through
        /// ListChanged events.
        /// </summary>
        BindingList<PrijemKomplet> allLines;

        /// <summary>
        /// Read from the header of whichever receipt the dictionary yields first; null when no
        /// receipt is active or that receipt has no header.
        /// </summary>
        public int? priDobID
        {
            get
            {
                return prijemi?.Values.FirstOrDefault()?.PrijemiHederi?.priDobID;
            }
        }




        /// <summary>
        /// Creates the context, the empty collections and the lock in its signaled state, so the
        /// first locked call proceeds at once.
        /// </summary>
        public AktivniPrijemi()
        {


            model = ModelFactory.getMSWModel();
            prijemi = new Dictionary<int, PrijemiSignalling>();
            aer = new AutoResetEvent(true);

            allLines = new BindingList<PrijemKomplet>();
        }

        /// <summary>
        /// Loads a pallet by key; throws when a pallet is already loaded, when plID is null or when
        /// no row matches, and ToDictionary also throws if the pallet lists the same artID twice.
        /// </summary>
        public void ucitajPaletu(int? plID)
        {
            if (Paleta != null) throw new Exception("Paleta je već aktivna. " + Paleta.loadNumber + ":" + Paleta.palletReference);
            if (plID.HasValue)
            {
                Palete tmpPaleta = model.Palete.FirstOrDefault(i => i.plID == plID.Value);
                if (tmpPaleta == null) throw new Exception("Paleta nije pronađena u bazi podataka.");
                Paleta = tmpPaleta;
                PaleteArtikli = Paleta.PaleteArtikli.ToDictionary(i => i.artID, p => p);
                return;
            }
            else
            {
                throw new Exception("Paleta nije pronađena jer nije dostavljen plID.");
            }


        }
        /// <summary>
        /// Loads a pallet by load number and pallet reference, which must match exactly one row;
        /// zero or several matches throw with the pair in the message.
        /// </summary>
        public void ucitajPaletu(string LoadRefNo, string PalletRefNo)
        {
            if (Paleta != null) throw new Exception("Paleta je već aktivna. " + Paleta.loadNumber + ":" + Paleta.palletReference);
            Palete[] tmpPaleta = model.Palete.Where(i => i.palletReference == PalletRefNo && i.loadNumber == LoadRefNo).ToArray();
            if (tmpPaleta.Length > 1) throw new Exception("Zadati podaci o paleti (" + LoadRefNo + ":" + PalletRefNo + ") su pronađeni za više od jedne palete.");
            if (tmpPaleta.Length == 0) throw new Exception("Paleta sa podacima: " + LoadRefNo + ":" + PalletRefNo + " nije pronađena u bazi podataka.");
            Paleta = tmpPaleta.FirstOrDefault();
            PaleteArtikli = Paleta.PaleteArtikli.ToDictionary(i => i.artID, p => p);
        }
        /// <summary>
        /// Unloads the pallet and throws when none is loaded; deduction rows already saved are not
        /// touched.
        /// </summary>
        public void zatvoriPaletu()
        {
            if (Paleta == null) throw new Exception("Ni jedna Paleta nije aktivna.");
            PaleteArtikli.Clear();
            Paleta = null;
        }


        /// <summary>
        /// A null quantity makes ubaciArtikal use the article's faktorp.
        /// </summary>
        public Rezultat ubaciArtikalByArtNo(string artNo)
        {
            return ubaciArtikalByArtNo(artNo, null);
        }

        /// <summary>
        /// Resolves an article number to an artID through the first line from getLinesFormArtNo and
        /// hands over to ubaciArtikal; the two take the lock in turn. An unknown number returns
        /// greska with the number attached.
        /// </summary>
        public Rezultat ubaciArtikalByArtNo(string artNo, decimal? kolicina)
        {
            try
            {
                if (prijemi != null && allLines != null)
                {
                    // Returns before any lookup when the delivery has pallets but none is loaded.
                    if (Paleta == null && postojePalete) return new Rezultat(Rezultat.statusiRezultata.potrebnoAktiviratiPaletu, "Potrebno je aktivirati paletu.");

                    List<PrijemKomplet> linije = getLinesFormArtNo(artNo);
                    if (linije != null && linije.Count > 0)
                    {
                        // Only the artID is taken; ubaciArtikal finds every line of that article
                        // again on its own.
                        return ubaciArtikal(linije.FirstOrDefault().art.artID, kolicina);
                    }
                    else
                    {
                        return new Rezultat(Rezultat.statusiRezultata.greska, "Ne postoji artikal.", artNo);
                    }
                }
                else
                {
                    return new Rezultat(Rezultat.statusiRezultata.nepostojiPrijemnica, "Ne postoji prijemnica.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Reloads the line's receipt row, article and unit from the database, overwriting unsaved
        /// values on those entities.
        /// </summary>
        public void osveziPodatkeLinije(PrijemKomplet prk)
        {
            if (model != null)
            {
                if (prk.prijemRed != null) model.Entry(prk.prijemRed).Reload();
                if (prk.art != null) model.Entry(prk.art).Reload();
                if (prk.jed != null) model.Entry(prk.jed).Reload();
            }
        }

        /// <summary>
        /// Adds a signed amount to the received quantity of one given line. The target is computed
        /// once from the value seen on entry: with primljeno 5 and kolicina -2 the target is 3,
        /// accepted when it is at least zero and at most potrebno. A zero amount still saves and
        /// logs but books nothing on the pallet.
        /// </summary>
        public Rezultat azurirajArtikal(PrijemKomplet prk, decimal kolicina)
        {
            aer.WaitOne();
            try
            {
                Rezultat ret = null;
                // The post-decrement test allows three retries after the first refused save, so
                // four saves at most.
                int PrimljenoPokusaja = 3;
                // Kept to check, after a conflict, that the reloaded value still equals the one
                // novaVrednost was computed from.
                decimal zateceno = prk.prijemRed.primljeno;
                bool ponovo = false;
                decimal novaVrednost = prk.prijemRed.primljeno + kolicina;
                if (novaVrednost >= 0)
                {
                    do
                    {
                        try
                        {
                            if (Paleta == null && postojePalete)
                            {
                                ret = new Rezultat(Rezultat.statusiRezultata.potrebnoAktiviratiPaletu, "Potrebno je aktivirati paletu.");
                                return ret;
                            }

                            ponovo = false;
                            // potrebno is read again on each pass, since a conflict reload can
                            // change it.
                            if (prk.prijemRed.potrebno >= novaVrednost)
                            {

                                prk.prijemRed.primljeno = novaVrednost;
                                prk.prijemRed.tlastchange = DateTime.Now;
                                // UpdatePaleta reads the amount from the line, not from a
                                // parameter, so it must be set before that call.
                                prk.primljenoDelta = kolicina;
                                if (Paleta != null)
                                {
                                    try
                                    {
                                        if (kolicina != 0) UpdatePaleta(prk);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Discards the in-memory primljeno change; UpdatePaleta
                                        // throws before it adds its deduction row, so nothing from
                                        // this call stays pending.
                                        model.Entry(prk.prijemRed).Reload();
                                        ret = new Rezultat(Rezultat.statusiRezultata.greskaAzuriranjaPaleta, ExceptionProcessing.ExtractMessage(ex));
                                        return ret;
                                    }
                                }


                                // Stores the line and any pallet deduction row in one save.
                                model.SaveChanges();
                                // The log call runs after the save has committed, so an exception
                                // here propagates with the quantity already saved.
                                ZavediPromenuVrednostiLinije(prk.prisig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.Azuriranje_kolicine_artikla, prk.prijemRed.praID, novaVrednost, kolicina, DnevnikTipoviGresaka.TIPGRESKE.NIJEGRESKA, Paleta?.plID);
                                ret = new Rezultat(Rezultat.statusiRezultata.sveOK, "Operacija OK.", prk) { kolicina = kolicina, overrideFaktoraPorudzbine = true };


                            }
                            else
                            {
                                ret = new Rezultat(Rezultat.statusiRezultata.previseJeSkinuto, "Nova količina je veća od potrebne količine.", prk);
                            }

                        }
                        catch (DbUpdateConcurrencyException ex)
                        {
                            // Overwrites the line with database values, including primljeno,
                            // before the retry decision.
                            ex.Entries.Single().Reload();
                            // The pallet deduction row of the refused save is dropped; a retry adds
                            // its own.
                            foreach (var e in model.ChangeTracker.Entries<PaleteSkidanja>().Where(e => e.State == EntityState.Added).ToList()) e.State = EntityState.Detached;
                            // Retries only while the stored primljeno is still the starting value,
                            // since novaVrednost was derived from it; a change from another
                            // station returns podatakJeAzurirao so the operator sees the new value
                            // first.
                            if (PrimljenoPokusaja-- > 0 && prk.prijemRed.primljeno == zateceno)
                            {
                                ponovo = true;

                            }
                            else
                            {
                                ret = new Rezultat(Rezultat.statusiRezultata.podatakJeAzurirao, "Količina je ažurirana na drugoj stanici. Proverite novu vrednost, pa pokušajte ponovo.", prk);
                            }


                        }
                    } while (ponovo);
                }
                else
                {
                    ret = new Rezultat(Rezultat.statusiRezultata.nemoguceOduzeti, "Ažurirana količina ne može biti manja od nule.", prk);
                }
                return ret;
            }
            finally
            {
                aer.Set();
            }

        }

        /// <summary>
        /// Books a pallet deduction for the line's primljenoDelta. The article must be on the
        /// loaded pallet and the delta must not exceed what remains: with potrebno 10 and 7 already
        /// taken, 4 is refused and 3 accepted. A negative delta passes both checks and adds a
        /// negative row. Every failure is rethrown in one general message with the cause as inner
        /// exception.
        /// </summary>
        private void UpdatePaleta(PrijemKomplet prk)
        {

            try
            {
                if (PaleteArtikli.ContainsKey(prk.art.artID))
                {

                    PaleteArtikli pritm = PaleteArtikli[prk.art.artID];

                    // Runs as a database query, so it sums saved deductions only; rows added but
                    // not yet saved are not counted.
                    decimal? skinutoSaPalete = model.PaleteSkidanja.Where(i => i.plArtID == pritm.plArtID).Sum(i => i.skinuto);

                    // Covers the case with no deductions: a null sum makes the lifted comparison
                    // in the next check false, so without this test an empty history would let any
                    // delta through.
                    if ((skinutoSaPalete == null || skinutoSaPalete == 0) && prk.primljenoDelta > pritm.potrebno)
                    {
                        throw new Exception(string.Format("Uložena količina od: {0:0.##}, je veća od stanja na paleti: {1:0.##}.", prk.primljenoDelta, pritm.potrebno));
                    }

                    if (prk.primljenoDelta > (pritm.potrebno - skinutoSaPalete))
                    {
                        throw new Exception(string.Format("Uložena količina od: {0:0.##}, je veća od preostalog stanja na paleti: {1:0.##}.", prk.primljenoDelta, (pritm.potrebno - skinutoSaPalete)));
                    }




                    // Only tracked here; the caller's SaveChanges stores it together with the
                    // line.
                    model.PaleteSkidanja.Add(new PaleteSkidanja() { plArtID = pritm.plArtID, skinuto = prk.primljenoDelta.GetValueOrDefault(), vremeSkidanja = DateTime.Now });

                }
                else
                {
                    throw new Exception("Artikal " + prk?.art?.artikal + " nije pronađen na paleti " + Paleta?.loadNumber + ":" + Paleta?.palletReference + ".");
                }
            }
            catch (Exception ex)
            {

                throw new Exception(" Došlo je do problema prilikom ažuriranja količine na paleti.", ex);
            }
        }

        /// <summary>
        /// A null quantity means the article's faktorp is used.
        /// </summary>
        public Rezultat ubaciArtikal(int artID)
        {
            return ubaciArtikal(artID, null);
        }

        /// <summary>
        /// Adds a quantity of an article, by default its faktorp, to that article's receipt lines
        /// in brReda order. Each line is reloaded; if the sum would exceed potrebno that line gives
        /// previseJeSkinuto and the next one is tried. Example: two lines needing 5 each, the first
        /// already at 5, a scan of 1: the first is refused, the second goes from 0 to 1 and the
        /// loop stops on sveOK.
        /// </summary>
        public Rezultat ubaciArtikal(int artID, decimal? kolicina)
        {
            bool ponovo = false;

            aer.WaitOne();
            try
            {
                if (prijemi != null && allLines != null)
                {
                    List<PrijemKomplet> lstPrPonude = allLines.Where((pr) => pr.art.artID == artID).OrderBy(pr => pr.prijemRed.brReda).ToList();
                    int PrimljenoPokusaja = 3;

                    if (lstPrPonude.Count > 0)
                    {
                        Rezultat ret = null;
                        foreach (PrijemKomplet prk in lstPrPonude)
                        {
                            // Gets the current primljeno from the database so scans from other
                            // stations count before the limit check.
                            model.Entry(prk.prijemRed).Reload();
                            PrimljenoPokusaja = 3;
                            bool factor_overrided;
                            if (!kolicina.HasValue)
                            {
                                kolicina = prk.art.faktorp;
                                factor_overrided = false;
                            }
                            else
                            {
                                factor_overrided = true;
                            }

                            // Null here only when no quantity was passed and faktorp gave none.
                            if (kolicina != null)
                            {
                                if (Paleta == null && postojePalete)
                                {
                                    // The loop still visits the remaining lines, and each gives
                                    // this same result.
                                    ret = new Rezultat(Rezultat.statusiRezultata.potrebnoAktiviratiPaletu, "Potrebno je aktivirati paletu.");
                                }
                                else
                                {
                                    do
                                    {
                                        ponovo = false;
                                        // Recomputed on every pass from the reloaded primljeno, so
                                        // a retry after a conflict checks the limit against the
                                        // other station's value.
                                        decimal? nova = kolicina + prk.prijemRed.primljeno;
                                        if (prk.prijemRed.potrebno >= nova)
                                        {

                                            prk.prijemRed.primljeno = nova.Value;
                                            prk.prijemRed.tlastchange = DateTime.Now;
                                            // Set before UpdatePaleta, which reads it from the
                                            // line.
                                            prk.primljenoDelta = kolicina;
                                            try
                                            {
                                                if (Paleta != null)
                                                {
                                                    try
                                                    {
                                                        UpdatePaleta(prk);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Discards the in-memory primljeno change and
                                                        // returns at once without trying further lines; the
                                                        // finally block still releases the lock.
                                                        model.Entry(prk.prijemRed).Reload();
                                                        return new Rezultat(Rezultat.statusiRezultata.greskaAzuriranjaPaleta, ExceptionProcessing.ExtractMessage(ex), prk);
                                                    }

                                                }
                                                // Stores the line and any pallet deduction row in
                                                // one save.
                                                model.SaveChanges();
                                                ZavediPromenuVrednostiLinije(prk.prisig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.PotvrdaAktivneStavkePrijemaMSW, prk.prijemRed.praID, nova.Value, kolicina, DnevnikTipoviGresaka.TIPGRESKE.NIJEGRESKA, Paleta?.plID);
                                                ret = new Rezultat(Rezultat.statusiRezultata.sveOK, "Operacija OK.", prk) { kolicina = kolicina, overrideFaktoraPorudzbine = factor_overrided };
                                                // Inside the do-while, continue jumps to the
                                                // condition. With ponovo false, this leaves the
                                                // retry loop with the success result.
                                                continue;
                                            }
                                            catch (DbUpdateConcurrencyException ex)
                                            {
                                                ret = new Rezultat(Rezultat.statusiRezultata.podatakJeAzuriran, "Podaci su menjani u međuvremenu.", prk);
                                                ex.Entries.Single().Reload();
                                                // The pallet deduction row of the refused save is
                                                // dropped; a retry adds its own.
                                                foreach (var e in model.ChangeTracker.Entries<PaleteSkidanja>().Where(e => e.State == EntityState.Added).ToList()) e.State = EntityState.Detached;
                                                // Three retries at most; after that ponovo stays
                                                // false and the next line is tried, with
                                                // podatakJeAzuriran as the result so far.
                                                if (PrimljenoPokusaja-- > 0)
                                                {
                                                    ponovo = true;

                                                }
                                                // Retries the same line with the reloaded primljeno
                                                // when ponovo was set.
                                                continue;
                                            }


                                        }
                                        // Reached only when the sum exceeds potrebno, because both
                                        // branches of the try end with continue.
                                        ret = new Rezultat(Rezultat.statusiRezultata.previseJeSkinuto, "Previše skenirano.", prk);



                                    } while (ponovo);

                                }

                            }
                            else
                            {
                                ret = new Rezultat(Rezultat.statusiRezultata.nemoguceOduzeti, "Količina nije mogla biti utvrđena.", prk);
                            }


                            // Stops at the first line that accepted the quantity; any other result
                            // lets the next line try.
                            if (ret != null && ret.status == Rezultat.statusiRezultata.sveOK)
                            {
                                break;
                            }


                        }
                        // The result of the last line tried, which is sveOK only when one
                        // accepted.
                        return ret;
                    }
                    else
                    {
                        return new Rezultat(Rezultat.statusiRezultata.greska, "Ne postoji artikal.", artID);
                    }


                }
                else
                {
                    return new Rezultat(Rezultat.statusiRezultata.nepostojiPrijemnica, "Ne postoji prijemnica.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                aer.Set();
            }

        }



        /// <summary>
        /// Writes a line change to the log through a stored procedure and returns the new log id
        /// from its output parameter, or null when it sets none. The error type id is passed only
        /// for real errors, NIJEGRESKA going in as null. The callers here ignore the returned id.
        /// </summary>
        private int? ZavediPromenuVrednostiLinije(int? dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI tipAktivnosti, int? praID, decimal? vrednost, decimal? deltavrednost, DnevnikTipoviGresaka.TIPGRESKE tipgreske, int? plID)
        {

            ObjectParameter redmodLogIDOut = new ObjectParameter("redmodLogID", typeof(int));
            short? tipGreskeID = null;
            if (tipgreske != DnevnikTipoviGresaka.TIPGRESKE.NIJEGRESKA) tipGreskeID = (short)tipgreske;
            model.MSW_P_ZavediPromenuVrednostiLinije(dokLogID, (short)tipAktivnosti, praID, vrednost, deltavrednost, plID, null, tipGreskeID, redmodLogIDOut);
            if (redmodLogIDOut.Value == DBNull.Value)
            {
                return null;
            }
            else
            {
                return (int?)redmodLogIDOut.Value;
            }

        }


        /// <summary>
        /// The prID keys of the active receipts, or an empty list when there are none.
        /// </summary>
        public List<int> getAktivneIDovePrijema()
        {
            List<int> retVal = new List<int>();
            if (prijemi != null)
            {
                retVal = prijemi.Keys.ToList();
            }
            return retVal;
        }

        /// <summary>
        /// Receipt numbers of the active receipts in dictionary order, or an empty list.
        /// </summary>
        public List<string> getAktivneBrojevePrijema()
        {
            List<string> retVal = new List<string>();
            if (prijemi != null)
            {
                foreach (PrijemiSignalling pt in prijemi.Values)
                {
                    retVal.Add(pt.brojPrijema);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Distinct supplier delivery numbers of the active receipts, found in memory by grouping
        /// on the number and keeping each group's value.
        /// </summary>
        public List<string> getAktivneBrojeveIsporukeDob()
        {
            List<string> retVal = new List<string>();
            if (prijemi != null)
            {
                var lstBrIsp = prijemi.Values.GroupBy(pt => pt.PrijemiHederi.brojIsporukeDob).Select(gpt => gpt.FirstOrDefault().PrijemiHederi.brojIsporukeDob);

                if (lstBrIsp.Any())
                {
                    retVal = lstBrIsp.ToList();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps a receipt number to the prID of the first active receipt with that number, or null
        /// when none matches.
        /// </summary>
        private int? listNameToListID(string brojPrijema)
        {
            int? retId = null;
            if (prijemi != null)
            {
                var tmpPri = prijemi.Values.Where(i => i.brojPrijema == brojPrijema);
                if (tmpPri.Any())
                {
                    retId = tmpPri.FirstOrDefault().prID;
                }
            }
            return retId;

        }

        /// <summary>
        /// Returns view rows still missing quantity for the delivery numbers of the active
        /// receipts, limited to statuses from Nov up to but not including Zatvoren. Returns null
        /// rather than an empty list when nothing is active or nothing is missing.
        /// </summary>
        public List<MSW_VW_PrijemiKomplet> listaNedostajucih()
        {
            aer.WaitOne();
            List<MSW_VW_PrijemiKomplet> ret = null;
            try
            {
                
                List<string> brispdob = getAktivneBrojeveIsporukeDob();
                if (brispdob != null && brispdob.Count > 0)
                {
                    // Contains on the local list becomes an IN condition in the generated SQL.
                    var viewPrij = model.MSW_VW_PrijemiKomplet.Where(prik => prik.stID >= (byte)StatusiEnum.ESTATPRI.Nov && prik.stID < (byte)StatusiEnum.ESTATPRI.Zatvoren && brispdob.Contains(prik.brojIsporukeDob) && prik.nedostaje > 0);
                    if (viewPrij.Any())
                    {
                        ret = viewPrij.ToList();
                    }
                }



            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                aer.Set();
            }
            return ret;

        }


        /// <summary>
        /// Closes the active receipts: pending edits are reloaded away, each status below Zatvoren
        /// is raised to Zatvoren, the save is retried up to three times on conflicts, and the
        /// confirmation is logged per receipt only after a successful save. The dictionary and line
        /// list are left as they are.
        /// </summary>
        public void zakljuciListe()
        {
            aer.WaitOne();
            try
            {
                bool ponovo = false;
                int logoutPrisutpaPokusaja = 3;
                ObjectParameter logoutOK = new ObjectParameter("logoutOK", typeof(bool));
                ObjectParameter dokID = new ObjectParameter("dokID", typeof(int));
                if (prijemi != null && allLines != null)
                {

                    do
                    {
                        ponovo = false;
                        // Runs on each pass so quantity edits not yet saved are dropped, not saved
                        // along with the status change.
                        cancelChanges();
                        foreach (PrijemiSignalling pri in prijemi.Values)
                        {
                            // Statuses are compared by numeric order; a receipt already at or past
                            // Zatvoren keeps its value.
                            if (pri.stID < (byte)StatusiEnum.ESTATPRI.Zatvoren)
                                pri.stID = (byte)StatusiEnum.ESTATPRI.Zatvoren;
                        }

                        try
                        {
                            model.SaveChanges();
                            foreach (PrijemiSignalling pri in prijemi.Values)
                            {
                                // The output parameters are reused for each receipt and not read
                                // afterwards.
                                model.MSW_P_ZavediPristupDokumentuPotvrdu(pri.dokLogID, logoutOK, dokID);
                            }

                        }
                        catch (DbUpdateConcurrencyException ex)
                        {
                            // Reloads the conflicting entries; the next pass sets their status
                            // again.
                            foreach (var entry in ex.Entries)
                            {
                                entry.Reload();
                            }

                            if (logoutPrisutpaPokusaja-- > 0)
                            {
                                ponovo = true;
                            }
                            else throw;

                        }
                    } while (ponovo);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                aer.Set();
            }

        }

        /// <summary>
        /// Returns the prIDs of open receipts for a delivery number, oldest tzapoceto first, or
        /// null when there are none.
        /// </summary>
        public int[] getIDsByBrojIsporukeDob(string brojIsporukeDob)
        {
            int[] ret = null;
            aer.WaitOne();
            try
            {
                var qryPritmID = model.PrijemiHederi.Where
                    (
                    hdr => hdr.brojIsporukeDob == brojIsporukeDob
                    && hdr.PrijemiSignalling.stID >= (byte)StatusiEnum.ESTATPRI.Nov
                    && hdr.PrijemiSignalling.stID < (byte)StatusiEnum.ESTATPRI.Zatvoren
                    ).OrderBy(hdr => hdr.PrijemiSignalling.tzapoceto).Select(hdr => hdr.prID);
                if (qryPritmID.Any())
                {
                    ret = qryPritmID.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                aer.Set();
            }
            return ret;
        }

        /// <summary>
        /// Activates every open receipt of a supplier delivery number and returns their numbers,
        /// refusing the delivery when two non-closed receipts share a receipt number. Each receipt
        /// becomes Aktivan with an activation log entry and joins the dictionary if absent. After
        /// the save, the line list is rebuilt from every receipt in the dictionary, earlier ones
        /// included. A null or blank number returns an empty array.
        /// </summary>
        public string[] syncOrders(string brojIsporukeDobavljaca)
        {
            aer.WaitOne();
            BindingList<string> retVal = new BindingList<string>();
            try
            {

                if (brojIsporukeDobavljaca != null && brojIsporukeDobavljaca.Trim() != "")
                {

                    int pridobId = 0;


                    // Counts receipt numbers used more than once among non-closed receipts of this
                    // delivery; unlike the next query it has no lower status bound.
                    var qd =
                    from pr in model.PrijemiSignalling
                    join ph in model.PrijemiHederi on pr.prID equals ph.prID
                    where pr.stID < (byte)StatusiEnum.ESTATPRI.Zatvoren && ph.brojIsporukeDob == brojIsporukeDobavljaca
                    group pr by pr.brojPrijema into grp
                    where grp.Count() > 1
                    select new
                    {
                        cnt = grp.Count(),
                        broj = grp.FirstOrDefault().brojPrijema
                    };



                    // A left join with PrijemiLocks that projects back to the receipt. A receipt
                    // appears once per lock row, or once when it has none; the loop below takes
                    // each receipt once.
                    var qry = model.PrijemiSignalling.Where(ord => ord.PrijemiHederi.brojIsporukeDob == brojIsporukeDobavljaca && ord.stID >= (byte)StatusiEnum.ESTATPRI.Nov && ord.stID < (byte)StatusiEnum.ESTATPRI.Zatvoren).
                            GroupJoin(model.PrijemiLocks, //kolekcija koja se spaja 
                            ord => ord.prID, //ključ glavne tabele
                            stat => stat.prID, //ključ spajane tabele
                            (ord, sts) => new { ord, sts }).SelectMany(h => h.sts.DefaultIfEmpty(), (h, stat) => h.ord);




                    // The query captures pridobId as a variable, so each pals.Any() below runs
                    // with the value pridobId holds at that moment, not the initial 0.
                    var pals = model.Palete.Where(pl => pl.priDobID == pridobId);


                    if (qd.Any())
                    {

                        string greska = "";
                        foreach (var pri in qd)
                        {

                            greska += string.Format("{0}: ({1})\n\r", pri.broj, pri.cnt);

                        }
                        // Each duplicated number is listed with its count, so a number shared by
                        // two receipts shows as its number followed by (2).
                        throw new Exception("Postoje duplikati prijema za listu '" + brojIsporukeDobavljaca + "'\n\r Lista spornih dokumenata:\n\r" + greska);
                    }

                    bool ponovo = false;
                    int syncPrisutpaPokusaja = 3;
                    do
                    {
                        ponovo = false;

                        // The context returns one tracked object per key, so Distinct by reference
                        // removes the repeats the join produces.
                        foreach (PrijemiSignalling tmpPripon in qry.ToList().Distinct())
                        {
                            ObjectParameter dokLogIDRetVal = new ObjectParameter("dokLogID", typeof(int));

                            tmpPripon.stID = (byte)StatusiEnum.ESTATPRI.Aktivan;
                            // Logs the activation under the signed-in user's stmodLogID; the
                            // returned id becomes dokLogID, which the suspension and closing calls
                            // later pass back.
                            model.MSW_P_ZavediPristupDokumentuAktivaciju(AAA.Authorization.credentials.stmodLogID, tmpPripon.prID, dokLogIDRetVal);
                            if (dokLogIDRetVal.Value != DBNull.Value)
                            {
                                tmpPripon.dokLogID = (int)dokLogIDRetVal.Value;
                            }

                            if (!prijemi.ContainsKey(tmpPripon.prID)) prijemi.Add(tmpPripon.prID, tmpPripon);
                            retVal.Add(tmpPripon.brojPrijema);
                            try
                            {
                                if (prijemi.Count > 0)
                                {
                                    // priDobID comes from whichever receipt the dictionary yields
                                    // first, and pals is then checked with it.
                                    pridobId = prijemi.Values.FirstOrDefault()?.PrijemiHederi?.priDobID ?? 0;
                                    postojePalete = pals.Any();
                                }
                                else
                                {
                                    postojePalete = false;
                                }

                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Nije moguće proveriti da li su za isporuku vezane palete.\n\r" + ExceptionProcessing.ExtractMessage(ex));
                            }
                        }
                        try
                        {
                            // Saves the status changes, then rebuilds the lines by pairing every
                            // PrijemiRazmena row with its article, unit and receipt.
                            model.SaveChanges();
                            allLines.Clear();
                            foreach (PrijemiSignalling pri in prijemi.Values)
                                foreach (PrijemiRazmena pra in pri.PrijemiRazmena)
                                    allLines.Add(new PrijemKomplet(pra, pra.Artikli, pra.JediniceMere, pri));
                        }
                        catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException ex)
                        {
                            foreach (var entry in ex.Entries)
                            {
                                entry.Reload();
                            }
                            // Three retries, then the conflict is rethrown.
                            if (syncPrisutpaPokusaja-- > 0)
                            {
                                ponovo = true;
                            }
                            else throw;

                        }
                    } while (ponovo);


                }
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                aer.Set();
            }
            return retVal.ToArray();
        }
        /// <summary>
        /// Replaces the active set: suspends whatever is open, then activates the given delivery;
        /// the two calls take the lock one after the other.
        /// </summary>
        public string[] loadOrders(string brojIsporukeDobavljaca)
        {
            try
            {
                closeOrders();
                return syncOrders(brojIsporukeDobavljaca);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Suspends the session: each Aktivan receipt becomes Suspendovan with a suspension log
        /// entry, every receipt leaves the dictionary whatever its status, the lines are cleared
        /// and the save is retried up to three times. It then unloads the pallet and swaps the
        /// context for a new one, so the next sync reads fresh data.
        /// </summary>
        public void closeOrders()
        {
            aer.WaitOne();
            bool ponovo = false;
            int logoutPrisutpaPokusaja = 3;
            ObjectParameter logoutOK = new ObjectParameter("logoutOK", typeof(bool));
            ObjectParameter dokID = new ObjectParameter("dokID", typeof(int));
            try
            {
                if (prijemi != null)
                {
                    // Keeps the suspended receipts so a retry can reapply their status after the
                    // dictionary is empty.
                    List<PrijemiSignalling> suspendovani = new List<PrijemiSignalling>();
                    do
                    {
                        ponovo = false;
                        cancelChanges();
                        // The dictionary is drained as it is processed, so a retry after a
                        // conflict suspends again only the receipts that the reload set back to 2,
                        // and logs nothing twice.
                        foreach (PrijemiSignalling sus in suspendovani.Where(i => i.stID == (byte)StatusiEnum.ESTATPRI.Aktivan)) sus.stID = (byte)StatusiEnum.ESTATPRI.Suspendovan;
                        while (prijemi.Values.Count > 0)
                        {
                            // Takes one key at a time and removes it, since a Dictionary cannot be
                            // changed while a foreach enumerates it.
                            int curKey = prijemi.Keys.FirstOrDefault();
                            PrijemiSignalling tmpPri = prijemi[curKey];
                            if (tmpPri.stID == (byte)StatusiEnum.ESTATPRI.Aktivan)
                            {
                                tmpPri.stID = (byte)StatusiEnum.ESTATPRI.Suspendovan;
                                model.MSW_P_ZavediPristupDokumentuSuspenziju(tmpPri.dokLogID, logoutOK, dokID);
                                suspendovani.Add(tmpPri);
                            }

                            prijemi.Remove(curKey);
                        }
                        allLines.Clear();
                        try
                        {
                            model.SaveChanges();

                        }
                        catch (DbUpdateConcurrencyException ex)
                        {
                            foreach (var entry in ex.Entries)
                            {
                                entry.Reload();
                            }
                            if (logoutPrisutpaPokusaja-- > 0)
                            {
                                ponovo = true;
                            }
                            else throw;

                        }
                    } while (ponovo);
                }
                // Unloading here leaves no pallet from the old context after the swap.
                if (Paleta != null)
                {
                    zatvoriPaletu();
                }
                // Disposing drops every tracked entity; the new context starts with none.
                model.Dispose();
                model = ModelFactory.getMSWModel();
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                aer.Set();
            }

        }



        /// <summary>
        /// Returns the lines whose article number equals artNO, or null when none match or no lines
        /// are loaded. Enumerable.OrderBy is stable, so the second sort makes brReda the main key
        /// and keeps prID order among equal brReda: lines (prID, brReda) (9,1), (4,2), (3,1) come
        /// out as (3,1), (9,1), (4,2).
        /// </summary>
        public List<PrijemKomplet> getLinesFormArtNo(string artNO)
        {
            List<PrijemKomplet> ret = null;
            aer.WaitOne();
            try
            {
                if (allLines != null && allLines.Count > 0)
                {
                    // get lines matching article no.
                    IEnumerable<PrijemKomplet> lst = allLines.Where(i => i.art != null && i.art.artikal == artNO);
                    lst = lst.OrderBy(i => i.prijemRed.prID);
                    lst = lst.OrderBy(i => i.prijemRed.brReda);
                    if (lst.Any())
                    {
                        ret = lst.ToList();
                    }

                }
            }
            catch (Exception ex)
            {

                throw new Exception("Nije moguće pribaviti artikal iz broja artikla.", ex);
            }
            finally
            {
                aer.Set();
            }
            return ret;
        }

        /// <summary>
        /// Reloads modified receipts and modified lines from the database so a later save does not
        /// store them; added or deleted entries are left alone. Errors are swallowed per entity
        /// type, so a failing reload skips the rest of that type but not the other.
        /// </summary>
        void cancelChanges()
        {
            if (model.ChangeTracker.HasChanges())
            {
                try
                {
                    foreach (var entry in model.ChangeTracker.Entries<PrijemiSignalling>().Where(e => e.State == EntityState.Modified).ToList())
                    {
                        entry.Reload();
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    foreach (var entry in model.ChangeTracker.Entries<PrijemiRazmena>().Where(e => e.State == EntityState.Modified).ToList())
                    {
                        entry.Reload();
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        bool disposed = false;
        /// <summary>
        /// Runs once: suspends any active receipts through closeOrders, which itself replaces the
        /// context, then disposes that context and the lock.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                if (prijemi != null)
                {
                    closeOrders();
                }
                model.Dispose();
                aer.Dispose();
            }
        }
    }

}

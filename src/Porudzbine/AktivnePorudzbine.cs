/*
 * Keeps a set of loaded orders and their lines in memory on one Entity Framework context and
 * applies picking operations to them. These operations take scanned quantities off lines and
 * baskets, reset quantities, close or detach orders, and read the shortage and packing views. A
 * single AutoResetEvent serves as the lock around most operations; it is not reentrant, so a
 * method holding it releases it before calling another method that waits on it, as zakljuciListu
 * does before detachOrder. Saves that hit a concurrency conflict reload the conflicting rows and
 * then either retry a bounded number of times or throw. azurirajStanjePikova polls picked amounts
 * over plain SQL connections, moves previousVersion up to the highest row version seen and
 * refreshes each matched line's baskets through proveriKorpe, while closeOrders detaches every
 * order and replaces the context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Threading;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

using SolviTec.DataFactories;
using SolviTec.Retdata;
using SolviTec.AAA;

namespace SolviTec.Porudzbine
{
    public partial class AktivnePorudzbine : IDisposable
    {
        /// <summary>
        /// Created signaled, so the first WaitOne passes at once; each WaitOne takes the lock and
        /// each Set gives it back. A call that waits while its own caller already holds the lock
        /// blocks for good, so skiniArtikalByArtNo lets getLinesFormArtNo take and release the lock
        /// before calling skiniArtikal.
        /// </summary>
        AutoResetEvent aer;
        /// <summary>
        /// Context shared by every operation; the loaded orders, lines and baskets are tracked by
        /// it, and closeOrders disposes it and makes a new one, so nothing from closed orders stays
        /// tracked.
        /// </summary>
        MSWEntities model;
        /// <summary>
        /// Loaded orders keyed by pID; detachOrder removes entries by ps.pID and listNameToListID
        /// reads pID back from the values.
        /// </summary>
        Dictionary<int, PorudzbineSignalling> porudzbine;
        /// <summary>
        /// Lines of all loaded orders in one list; skiniArtikal, getLinesFormArtNo, azurirajKorpu
        /// and deaktivirajkorpu search it.
        /// </summary>
        BindingList<LinijaPorudzbineKomplet> allLines;
        /// <summary>
        /// Lookup by paID that azurirajStanjePikova uses to find a line from a database row.
        /// clearLines empties it.
        /// </summary>
        Dictionary<int, LinijaPorudzbineKomplet> allLinesDict;

        short? _kodJid;
        short? _deklTipId;

        /// <summary>
        /// closeOrders sets this and deklTipID back to null.
        /// </summary>
        public short? kodJID
        {
            get
            {
                return _kodJid;
            }
            set
            {
                _kodJid = value;
            }
        }

        public short? deklTipID
        {
            get
            {
                return _deklTipId;
            }
            set
            {
                _deklTipId = value;
            }
        }

        /// <summary>
        /// Highest row version seen by azurirajStanjePikova, kept as the 8 bytes the reader
        /// returned; the parameterless overload passes it as minV on the next poll, and detachOrder
        /// resets it to null.
        /// </summary>
        public byte[] previousVersion;
        /// <summary>
        /// Set by the first Dispose, so a second call does nothing.
        /// </summary>
        bool disposing = false;
        
        public Dictionary<int,PorudzbineSignalling> Porudzbine
        {
            get
            {
                return porudzbine;
            }
        }

        public BindingList<LinijaPorudzbineKomplet> Linije
        {
            get
            {
                return allLines;
            }
        }

        /// <summary>
        /// All collections start empty; orders come in through loadOrders.
        /// </summary>
        public AktivnePorudzbine()
        {
            model = ModelFactory.getMSWModel();
            porudzbine = new Dictionary<int, PorudzbineSignalling>();
            aer = new AutoResetEvent(true);
            allLines = new BindingList<LinijaPorudzbineKomplet>();
            allLinesDict = new Dictionary<int, LinijaPorudzbineKomplet>();
        }

        /// <summary>
        /// Resolves the article number to an artID through the first line that getLinesFormArtNo
        /// returns and hands it to skiniArtikal, which then considers every line of that article,
        /// not only that first one. getLinesFormArtNo returns null when nothing matches, which
        /// gives nemaArtikla with the number attached; no loaded orders gives nemaPodataka.
        /// </summary>
        public Rezultat skiniArtikalByArtNo(string artNo, decimal? kolicina, short? korpaID)
        {
            Rezultat r;
            try
            {
                if (porudzbine != null && allLines != null)
                {
                    var lines = getLinesFormArtNo(artNo);
                    if (lines != null && lines.Count > 0)
                    {
                        r = skiniArtikal(lines.FirstOrDefault().artikal.artID, kolicina, korpaID);
                    }
                    else { r = new Rezultat(Rezultat.statusiRezultata.nemaArtikla, "Ne postoji artikal.", artNo); }
                }
                else { r = new Rezultat(Rezultat.statusiRezultata.nemaPodataka, "Ne postoji porudžbina."); }

                return r;

            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Overwrites the article, unit, order and line entities of pr with database values,
        /// dropping any unsaved changes on them; null parts are skipped and the lock is not taken.
        /// </summary>
        public void reloadLine(LinijaPorudzbineKomplet pr)
        {
            if (pr != null)
            {
                if (model != null)
                {
                    if (pr.artikal != null) { model.Entry(pr.artikal).Reload(); }
                    if (pr.jedm != null) { model.Entry(pr.jedm).Reload(); }
                    if (pr.porudzbinaSig != null) { model.Entry(pr.porudzbinaSig).Reload(); }
                    if (pr.porudzbinaRed != null) { model.Entry(pr.porudzbinaRed).Reload(); }
                }
            }
        }

        /// <summary>
        /// Takes kolicina off the first line of artID, by brReda, that can take it, then saves and
        /// logs the change. With korpaID only lines listing that basket count, and the basket must
        /// still hold enough. A line that refuses the amount is passed over for the next, so when
        /// no line accepts it the reason from the last line is returned. Worked: trazeno 10,
        /// odvojeno 8, kolicina 3 gives 11, above 10, so that line is logged as PREKORACENJE and
        /// the next line by brReda is tried.
        /// </summary>
        public Rezultat skiniArtikal(int artID, decimal? kolicina, short? korpaID)
        {
            Rezultat r = null;
            bool zadataKolicina = kolicina != null;

            aer.WaitOne();
            try
            {
                if (porudzbine != null && allLines != null)
                {
                    List<LinijaPorudzbineKomplet> porLines = allLines.Where(pr => pr.porudzbinaRed.artID == artID).OrderBy(pr => pr.porudzbinaRed.brReda).ToList();
                    if (porLines.Count > 0)
                    {
                        r = null;
                        if (korpaID != null)
                        {
                            // With a basket given, lines that do not list it drop out; if none are
                            // left the call ends with artikalNePripadaPromeni before anything is
                            // changed.
                            porLines = porLines.Where(i => i.korpeIDs.Contains(korpaID.Value)).ToList();
                            if (porLines.Count == 0)
                            {
                                r = new Rezultat(Rezultat.statusiRezultata.artikalNePripadaPromeni, "Artikal se ne nalazi u aktivnoj korpi.");
                                return r;
                            }
                        }

                        // Reset to 5 for each line; because brokrug-- > 0 is tested after each
                        // conflict, one line gets up to six save attempts, five retries, before
                        // the method throws.
                        int brokrug = 5;
                        bool ponovo = false;

                        foreach (var lp in porLines)
                        {
                            brokrug = 5;
                            do
                            {
                                ponovo = false;

                                // A null quantity means one unit of the article's faktorp. After
                                // the first pass kolicina is no longer null, so later lines and
                                // retries reuse that value; zadataKolicina keeps telling whether
                                // the caller gave it.
                                if (kolicina == null) { kolicina = lp.artikal.faktorp; }
                                // An article without faktorp gives no quantity, as in receiving.
                                if (kolicina == null) { r = new Rezultat(Rezultat.statusiRezultata.nemoguceOduzeti, "Količina nije mogla biti utvrđena.", lp); break; }

                                decimal? novoOdvojeno = kolicina + lp.porudzbinaRed.odvojeno;
                                // Equality is allowed, so a line may be filled exactly: trazeno
                                // 10, odvojeno 7, kolicina 3 gives 10 and is accepted.
                                if (lp.porudzbinaRed.trazeno >= novoOdvojeno)
                                {
                                    if (korpaID != null)
                                    {
                                        // Basket entry of this line for korpaID; its free amount
                                        // is inkol minus outkol. Worked: inkol 6, outkol 4 leaves
                                        // 2, so a kolicina of 3 is refused with nemaArtikalaUKorpi
                                        // and the next line is tried.
                                        PorudzbineZadaciLinijeKorpe pk = lp.PZKorpe.Where(i => i.kpID == korpaID.Value).FirstOrDefault();
                                        decimal slob = pk.inkol - pk.outkol;
                                        if (slob < kolicina)
                                        {
                                            r = new Rezultat(Rezultat.statusiRezultata.nemaArtikalaUKorpi, "U korpi se ne nalazi dovoljno artikala.", lp);
                                        }
                                        else
                                        {
                                            // Line and basket are changed together so that one
                                            // SaveChanges writes both; the logs are written only
                                            // after that save succeeds.
                                            lp.porudzbinaRed.odvojeno = novoOdvojeno.Value;
                                            lp.porudzbinaRed.tlastchange = DateTime.Now;

                                            pk.outkol += kolicina.Value;

                                            try
                                            {
                                                model.SaveChanges();

                                                // The id returned for the line log entry is passed
                                                // into the basket log entry for the same change.
                                                var redmodLogID = ZavediPromenuVrednostiLinije(lp.porudzbinaSig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.PROMENAVREDNOSTI, lp.porudzbinaRed.paID, novoOdvojeno.Value, kolicina, DnevnikTipoviGresaka.TIPGRESKE.NEMAGRESKE);
                                                ZavediPromenuStanjaKorpe(redmodLogID, korpaID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.PROMENAVREDNOSTI, lp.porudzbinaRed.paID, novoOdvojeno.Value, kolicina);

                                                r = new Rezultat(Rezultat.statusiRezultata.sveOK, "Operacija OK.", lp);
                                                // kolicina here is the amount actually used, which
                                                // is the article's faktorp when the caller passed
                                                // null; overrideFaktoraPorudzbine tells the caller
                                                // whether it gave one.
                                                r.kolicina = kolicina;
                                                r.overrideFaktoraPorudzbine = zadataKolicina;

                                                // Leaves the retry loop. ponovo stays false, so the
                                                // line loop also stops on the sveOK check below.
                                                break;
                                            }
                                            catch (DbUpdateConcurrencyException ex_abs)
                                            {
                                                // Reloading the line and the basket, whichever of
                                                // them conflicted, makes the next pass recompute novoOdvojeno
                                                // and the free amount from current database values.
                                                foreach (var entry in ex_abs.Entries) { entry.Reload(); }
                                                model.Entry(pk).Reload();
                                                model.Entry(lp.porudzbinaRed).Reload();
                                                r = new Rezultat(Rezultat.statusiRezultata.nemaPodataka, "Linija porudžbine je nepredviđeno izmenjena na drugom mestu.", lp);

                                                // After the last allowed retry the conflict turns
                                                // into a general exception, which the outer catch
                                                // rethrows once finally has released the lock.
                                                if (brokrug-- > 0) { ponovo = true; } else { throw new Exception("Linija porudžbine je nepredviđeno izmenjena na drugom mestu."); }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a basket only the line's odvojeno and change
                                        // time are set before the save.
                                        lp.porudzbinaRed.odvojeno = novoOdvojeno.Value;
                                        lp.porudzbinaRed.tlastchange = DateTime.Now;

                                        try
                                        {
                                            model.SaveChanges();
                                            ZavediPromenuVrednostiLinije(lp.porudzbinaSig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.PROMENAVREDNOSTI, lp.porudzbinaRed.paID, novoOdvojeno.Value, kolicina, DnevnikTipoviGresaka.TIPGRESKE.NEMAGRESKE);

                                            r = new Rezultat(Rezultat.statusiRezultata.sveOK, "Operacija OK.", lp);
                                            r.kolicina = kolicina;
                                            r.overrideFaktoraPorudzbine = zadataKolicina;
                                            break;
                                        }
                                        catch (DbUpdateConcurrencyException ex_abs)
                                        {
                                            // The line is reloaded too when another entry
                                            // conflicted, so the next pass recomputes novoOdvojeno from it.
                                            foreach (var entry in ex_abs.Entries) { entry.Reload(); }
                                            model.Entry(lp.porudzbinaRed).Reload();
                                            r = new Rezultat(Rezultat.statusiRezultata.nemaPodataka, "Linija porudžbine je nepredviđeno izmenjena na drugom mestu.", lp);

                                            if (brokrug-- > 0) { ponovo = true; } else { throw new Exception("Linija porudžbine je nepredviđeno izmenjena na drugom mestu."); }
                                        }
                                    }

                                }
                                else
                                {
                                    // A refused scan is logged with the value it would have
                                    // produced and PREKORACENJE, but nothing is saved and the line
                                    // stays as it was.
                                    ZavediPromenuVrednostiLinije(lp.porudzbinaSig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.PROMENAVREDNOSTI, lp.porudzbinaRed.paID, novoOdvojeno.Value, kolicina, DnevnikTipoviGresaka.TIPGRESKE.PREKORACENJE);
                                    r = new Rezultat(Rezultat.statusiRezultata.previseArtikala, "Previše skenirano.", lp);
                                }

                            } while (ponovo);

                            // The first success ends the search; otherwise r keeps the outcome of
                            // the last line tried.
                            if (r != null && r.status == Rezultat.statusiRezultata.sveOK) { break; }
                        }
                    }
                    else { r = new Rezultat(Rezultat.statusiRezultata.nemaArtikla, "Ne postoji artikal.", artID); }
                }
                else { r = new Rezultat(Rezultat.statusiRezultata.nemaPodataka, "Ne postoji porudžbina."); }

            }
            catch (Exception ex) { r = null; throw ex; }
            finally { aer.Set(); }
            return r;
        }

        /// <summary>
        /// Writes one basket log entry through a stored procedure, passing the line log id that
        /// ZavediPromenuVrednostiLinije returned for the same change. The result is null in every
        /// case.
        /// </summary>
        public int? ZavediPromenuStanjaKorpe(int? redmodLogID, short? korpaID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI tipAktivnosti, int? paID, decimal? vrednost, decimal? deltavrednost)
        {
            var korpalogID = new ObjectParameter("korpaLogID", typeof(int));
            model.SELVARO_P_ZavediPromenuKorpeKolicine(redmodLogID, paID, korpaID, (short)tipAktivnosti, null, vrednost, deltavrednost, korpalogID);

            return null;
        }

        /// <summary>
        /// Writes one line log entry through a stored procedure and returns the id from its
        /// redmodLogID output, or null when the output comes back as DBNull.
        /// </summary>
        public int? ZavediPromenuVrednostiLinije(int? dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI tipAktivnosti, int? paID, decimal? vrednost, decimal? deltavrednost, DnevnikTipoviGresaka.TIPGRESKE tipgreske)
        {
            var redmodLogID = new ObjectParameter("redmodLogID", typeof(int));
            short? tipGreskeID = null;
            // NEMAGRESKE is sent as a null error id; any other value is sent as its short code.
            if (tipgreske != DnevnikTipoviGresaka.TIPGRESKE.NEMAGRESKE) { tipGreskeID = (short)tipgreske; }
            model.SELVARO_P_ZavediPromenuVrednostiLinije(dokLogID, (short)tipAktivnosti, paID, vrednost, deltavrednost, null, null, tipGreskeID, redmodLogID);

            if (redmodLogID.Value == DBNull.Value) { return null; } else { return (int?)redmodLogID.Value; }
            
        }

        /// <summary>
        /// Sets odvojeno and odstampano to zero on every loaded line in one save, then logs each
        /// line with ANULIRANJEPORUDZBINE and the amount removed. Worked: odvojeno 7 gives
        /// odvojenoDelta −7, logged with value 0. brokrug 3 allows three retries, four attempts in
        /// all, before it throws.
        /// </summary>
        public void resetKolicina()
        {
            aer.WaitOne();
            try
            {
                if (porudzbine != null && allLines != null)
                {

                    bool ponovo = false;
                    int brokrug = 3;

                    do
                    {
                        ponovo = false;

                        foreach (LinijaPorudzbineKomplet lpk in allLines)
                        {
                            // The delta is taken before zeroing and is taken again on each retry
                            // from the reloaded values, so the log gets the amount the database
                            // held at the time of the save that succeeded.
                            lpk.odvojenoDelta = decimal.Zero - lpk.porudzbinaRed.odvojeno;

                            lpk.porudzbinaRed.odstampano = decimal.Zero;
                            lpk.porudzbinaRed.odvojeno = decimal.Zero;
                        }

                        try
                        {
                            model.SaveChanges();

                            // Logging runs only after the save succeeds; a conflicting save logs
                            // nothing.
                            foreach (LinijaPorudzbineKomplet lpk in allLines)
                            {
                                ZavediPromenuVrednostiLinije(lpk.porudzbinaSig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.ANULIRANJEPORUDZBINE, lpk.porudzbinaRed.paID, decimal.Zero, lpk.odvojenoDelta, DnevnikTipoviGresaka.TIPGRESKE.NEMAGRESKE);
                            }
                        }
                        catch (DbUpdateConcurrencyException ex_abs)
                        {
                            // Every line is reloaded, since the whole save was refused and the
                            // retry takes each delta from the database values.
                            foreach (var entry in ex_abs.Entries) { entry.Reload(); }
                            foreach (LinijaPorudzbineKomplet lpk in allLines) { model.Entry(lpk.porudzbinaRed).Reload(); }
                            if (brokrug-- > 0) { ponovo = true; } else { throw new Exception("Prilikom pokušaja reseta količina je utvrđeno da su redovi menjani na drugom mestu."); }
                        }

                    } while (ponovo);
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                aer.Set();
            }
        }


        /// <summary>
        /// A copy of the keys; an empty list, never null, when nothing is loaded.
        /// </summary>
        public List<int> getAktivneIDovePorudzbina()
        {
            List<int> lst = new List<int>();

            if (porudzbine != null)
            {
                lst = porudzbine.Keys.ToList();
            }

            return lst;
        }

        /// <summary>
        /// One number per loaded order, in dictionary order.
        /// </summary>
        public List<string> getAktivneBrojevePorudzbina()
        {
            List<string> lst = new List<string>();

            if (porudzbine != null)
            {
                foreach (var p in porudzbine.Values)
                {
                    lst.Add(p.brojPorudzbine);
                }
            }

            return lst;
        }

        /// <summary>
        /// First loaded order with that number; null when none matches.
        /// </summary>
        public int? listNameToListID(string brojPorudzbine)
        {
            int? ret = null;

            if (porudzbine != null)
            {
                var lst = porudzbine.Values.Where(i => i.brojPorudzbine == brojPorudzbine);
                
                if (lst.Any())
                {
                    ret = lst.FirstOrDefault().pID;
                }
            }
            
            return ret;
        }

        /// <summary>
        /// An unknown number does nothing; a known one is closed through the int overload.
        /// </summary>
        public void zakljuciListu(string brojPorudzbine)
        {
            int? pID = null;

            try 
            {
                if (porudzbine != null)
                {
                    pID = listNameToListID(brojPorudzbine);
                    if (pID != null)
                    {
                        zakljuciListu(pID.Value);
                    }
                }
            }
            catch(Exception ex){ throw ex; }
        }

        /// <summary>
        /// Marks the order Zatvoren, saves, records the confirmation through a procedure and then
        /// detaches the order. The result is null in every case. An id that is not loaded only
        /// releases the lock.
        /// </summary>
        public int? zakljuciListu(int listID)
        {
            aer.WaitOne();
            try
            {

                if (porudzbine != null && allLines != null && porudzbine.ContainsKey(listID))
                {
                    var logoutOK = new ObjectParameter("logoutOK", typeof(bool));
                    var dokID = new ObjectParameter("dokID", typeof(int));

                    PorudzbineSignalling ps = porudzbine[listID];
                    ps.stID = (byte)StatusiEnum.ESTATPOR.Zatvoren;
                    try
                    {
                        model.SaveChanges();
                        model.SELVARO_P_ZavediPristupDokumentuPotvrdu(ps.dokLogID, logoutOK, dokID);                           
                        // The lock has to be released before detachOrder, which waits on it;
                        // holding it here would block this thread forever.
                        aer.Set();
                        detachOrder(ps);
                    }
                    catch (DbUpdateConcurrencyException ex_abs)
                    {
                        // Reloading the conflicting entries replaces the local Zatvoren status
                        // with the database value, and the order stays loaded.
                        foreach (var entry in ex_abs.Entries) { entry.Reload(); }
                        aer.Set();
                        throw new Exception("Prilikom zaključenja liste je došlo do nepredviđene promene podataka.");
                    }
                }
                else { aer.Set(); }
            }
            catch (Exception ex) { aer.Set(); throw ex; }
            return null;
        }

        /// <summary>
        /// Saves all pending changes under the lock. On a concurrency conflict the conflicting
        /// entries are reloaded, losing their local changes, and a general exception is thrown.
        /// </summary>
        public void saveChanges()
        {
            aer.WaitOne();
            try
            {
                model.SaveChanges();
            }
            catch (DbUpdateConcurrencyException ex_abs)
            {
                foreach (var entry in ex_abs.Entries) { entry.Reload(); }
                throw new Exception("Redovi su promenjeni na drugoj stanici. Proverite gde se još radi sa ovom porudžbinom.");
            }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
        }

        /// <summary>
        /// Reads the database, not the loaded set: orders that have at least one line with trazeno
        /// above zero and a status from Nov up to but not including Zatvoren. Takes no lock and
        /// changes nothing in porudzbine; any error is wrapped.
        /// </summary>
        public List<PorudzbineSignalling> pribaviListuAktivnihPorudzbina()
        {
            List<PorudzbineSignalling> plist = null;

            try
            {
                plist = model
                    .PorudzbineSignalling
                    .Where(pr => pr.PorudzbineRazmena.Any(i=>i.trazeno > 0))
                    .Where(pr => pr.stID >= (byte)StatusiEnum.ESTATPOR.Nov && pr.stID < (byte)StatusiEnum.ESTATPOR.Zatvoren)
                    .ToList();
            }
            catch(Exception ex)
            {
                throw new Exception("Došlo je do greške prilikom pribavljanja liste aktivnih porudzbina.", ex);
            }
            
            return plist;
        }

        /// <summary>
        /// Clears the lines of every loaded order, not only one. The dictionary is emptied, so a
        /// later refresh finds no line in it.
        /// </summary>
        void clearLines()
        {
            allLines.Clear();
            if (allLinesDict != null)
            {
                allLinesDict.Clear();
            }
        }
        
        /// <summary>
        /// Detaches everything that was loaded and renews the context before handing the keys to
        /// syncOrders, whose result is returned.
        /// </summary>
        public string[] loadOrders(string[] keys)
        {
            try
            {
                closeOrders();
                return syncOrders(keys);
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Reloads the order first so the status test uses the database value. An ISPISANA order is
        /// set to IMAJUCISTAMPU and its suspension is recorded through a procedure; any other
        /// status is left as it is. The order then leaves porudzbine and the change is saved.
        /// </summary>
        public void detachOrder(PorudzbineSignalling ps)
        {
            aer.WaitOne();
            try
            {
                model.Entry(ps).Reload();
                if (ps.stID == (int)PorudzbineSignalling.STATUSILISTE.ISPISANA)
                {
                    var logoutOK = new ObjectParameter("logoutOK", typeof(bool));
                    var dokID = new ObjectParameter("dokID", typeof(int));

                    ps.stID = (int)PorudzbineSignalling.STATUSILISTE.IMAJUCISTAMPU;

                    model.SELVARO_P_ZavediPristupDokumentuSuspenziju(ps.dokLogID, logoutOK, dokID);
                }
                porudzbine.Remove(ps.pID);
                model.SaveChanges();
                
                // With previousVersion null, the next parameterless azurirajStanjePikova passes no
                // value for minV.
                previousVersion = null;

                clearLines();
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                aer.Set();
            }
        }

        /// <summary>
        /// detachOrder removes each order from porudzbine, so the loop ends when the dictionary is
        /// empty, and an exception from detachOrder ends it early. The context is then disposed and
        /// replaced under the lock.
        /// </summary>
        public void closeOrders()
        {
            kodJID = null;
            deklTipID = null;
            while (porudzbine.Any()) { detachOrder(porudzbine.First().Value); }
            aer.WaitOne();
            try { model.Dispose(); model = ModelFactory.getMSWModel(); }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
        }

        /// <summary>
        /// Covers every loaded order.
        /// </summary>
        public List<List<SELVARO_VW_PorudzbineKomplet>> listaNedostajucihPoListama()
        {
            return listaNedostajucihPoListama(null);
        }

        /// <summary>
        /// Rows of the view with nedostaje above zero for the given order ids, or for all loaded
        /// orders when null, with one inner list per pID. Returns null, not an empty list, when no
        /// row qualifies; Any and the foreach each run the query against the database.
        /// </summary>
        public List<List<SELVARO_VW_PorudzbineKomplet>> listaNedostajucihPoListama(int[] listeIDs)
        {
            aer.WaitOne();
            List<List<SELVARO_VW_PorudzbineKomplet>> plist = null;
            try
            {
                if (listeIDs == null)
                {
                    listeIDs = porudzbine.Keys.ToArray();
                }

                var vwlst = model
                    .SELVARO_VW_PorudzbineKomplet
                    .Join(listeIDs, pk => pk.pID, pd => pd, (pk, pd) => new { pk, pd })
                    .Where(i => i.pk.nedostaje > 0 )
                    .GroupBy(i => i.pk.pID, i => i.pk);

                    
                if (vwlst.Any())
                {
                    plist = new List<List<SELVARO_VW_PorudzbineKomplet>>();
                    foreach (var grupa in vwlst)
                    {
                        if (grupa.Count() > 0)
                        {
                            var lst = grupa.ToList();
                            if (lst != null) { plist.Add(lst); }
                        }
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
            return plist;

        }

        /// <summary>
        /// Same filter as the grouped version, but over all loaded orders as one flat list ordered
        /// by adrpolice; null when no row qualifies.
        /// </summary>
        public List<SELVARO_VW_PorudzbineKomplet> listaNedostajucih()
        {
            aer.WaitOne();
            List<SELVARO_VW_PorudzbineKomplet> plist = null;
            try
            {
                var vwlst = model
                    .SELVARO_VW_PorudzbineKomplet
                    .Join(porudzbine.Keys, pk => pk.pID, pd => pd, (pk, pd) => new { pk, pd })
                    .Where(i => i.pk.nedostaje > 0)
                    .OrderBy(i => i.pk.adrpolice)
                    .Select(i => i.pk);

                if (vwlst.Any())
                {
                        plist = vwlst.ToList();
                }
            }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
            return plist;

        }

        public List<List<SELVARO_VW_PorudzbineKomplet>> listaZaPakovanjePoListama(bool stampajSve)
        {
            return listaZaPakovanjePoListama(stampajSve, null);
        }

        /// <summary>
        /// With stampajSve false only rows with odvojeno above zero and neodstampano above zero are
        /// kept. Rows are grouped per pID; null when nothing is left.
        /// </summary>
        public List<List<SELVARO_VW_PorudzbineKomplet>> listaZaPakovanjePoListama(bool stampajSve, int[] listeIDs)
        {
            aer.WaitOne();
            try
            {
                if (listeIDs == null)
                {
                    listeIDs = porudzbine.Keys.ToArray();
                }

                List<List<SELVARO_VW_PorudzbineKomplet>> plist = null;

                var vwlst = model
                    .SELVARO_VW_PorudzbineKomplet
                    .Join(listeIDs, pk => pk.pID, pd => pd, (pk, pd) => pk);

                if (!stampajSve)
                {
                    vwlst = vwlst.Where(i => i.odvojeno > 0 && i.neodstampano > 0);
                }

                if (vwlst.Any())
                {
                    plist = new List<List<SELVARO_VW_PorudzbineKomplet>>();
                    foreach (var grupa in vwlst.GroupBy(i => i.pID))
                    {
                        plist.Add(grupa.ToList());
                    }
                    return plist;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
        }

        /// <summary>
        /// For every order that appears in lista, sets odstampano to odvojeno on all of that
        /// order's lines in the database, not only on the rows passed in. Worked: a list holding
        /// one row of pID 5 updates every PorudzbineRazmena row of pID 5. A null list saves
        /// nothing.
        /// </summary>
        public void potvrdiOstampano(List<SELVARO_VW_PorudzbineKomplet> lista)
        {
            aer.WaitOne();
            try
            {
                int[] pl = new int[] { };

                if (lista != null)
                {
                    pl = lista.Select(pk => pk.pID).Distinct().ToArray();
                
                    var prl = model
                       .PorudzbineRazmena
                       .Join(pl, pr => pr.pID, pk => pk, (pr, pk) => pr);

                    foreach (var pr in prl)
                    {
                        pr.odstampano = pr.odvojeno;
                    }
                    model.SaveChanges();
                }
            }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
        }

        /// <summary>
        /// Matches the article number on loaded lines that have an article; the final order is by
        /// brReda. Returns null when nothing matches, and any error is wrapped.
        /// </summary>
        public List<LinijaPorudzbineKomplet> getLinesFormArtNo(string artNO)
        {
            List<LinijaPorudzbineKomplet> plist = null;
            aer.WaitOne();
            try
            {
                if (allLines != null)
                {
                    if (allLines.Count > 0)
                    {
                        var linesList = allLines.Where(i => i.artikal != null && i.artikal.artikal == artNO);
                        linesList = linesList.OrderBy(i => i.porudzbinaRed.pID);
                        linesList = linesList.OrderBy(i => i.porudzbinaRed.brReda);

                        if (linesList.Any()) { plist = linesList.ToList(); }
                    }
                }
            }
            catch (Exception ex) { throw new Exception("Nije moguće pribaviti artikal iz broja artikla.", ex); }
            finally { aer.Set(); }
            return plist;
        }

        /// <summary>
        /// Sums pikirano over all PorudzbineZadaciLinije rows of the line; the grouped query has no
        /// element when there are none, so the result is then null. The lock is not taken.
        /// </summary>
        public decimal? pribaviPikirano(int paID)
        {
            decimal? ret = null;

            try
            {
                if (model != null)
                {
                    var data = model
                        .PorudzbineZadaciLinije
                        .Where(pk => pk.paID == paID)
                        .GroupBy(pk => pk.paID)
                        .Select(grp => grp.Sum(i => i.pikirano));

                    ret = data.FirstOrDefault();
                }
            }
            catch(Exception ex){ throw new Exception("Došlo je do problema prilikom pribavljanja stanja pikova. \n\r" + ex.Message, ex); }

            return ret;
        }

        /// <summary>
        /// Polls from previousVersion for all loaded orders; with none loaded pIDs stays null, and
        /// the overload returns false without querying.
        /// </summary>
        public bool azurirajStanjePikova()
        {
            int[] pIDs = null;

            if (porudzbine != null && porudzbine.Count > 0)
            {
                pIDs = porudzbine.Keys.ToArray();
            }

            return azurirajStanjePikova(previousVersion, pIDs);
        }

        /// <summary>
        /// Waits at most 100 ms for the lock; when another call holds it, the poll is skipped and
        /// false returned, and finally calls Set only when the lock was taken. Returns true when
        /// the procedure returned any row, even when no row matched a loaded line.
        /// </summary>
        public bool azurirajStanjePikova(byte[] maxVersion, int[] pIDs)
        {

            bool trylock = aer.WaitOne(100);
            bool ret = false;
           
            try
            {
                if (trylock && model != null && pIDs != null)
                {
                    // Rows of the structured pIDs parameter: one column n, one row per order id.
                    DataTable dtblPIKID = new DataTable();
                    dtblPIKID.Columns.Add(new DataColumn("n", typeof(int)));

                    foreach (int i in pIDs)
                    {
                        DataRow dr;
                        dr = dtblPIKID.NewRow();
                        dr["n"] = i;
                        dtblPIKID.Rows.Add(dr);
                    }

                    using (MSWSQLConnectionFactory mcf = new MSWSQLConnectionFactory())
                    {
                        using (SqlConnection sconn = mcf.createConnection())
                        {
                            // A second open connection lets proveriKorpe run its commands while
                            // the reader on sconn is still open.
                            using (SqlConnection sconn2 = mcf.createConnection())
                            {
                                sconn.Open();
                                sconn2.Open();
                                using (SqlCommand sqlcmd = new SqlCommand())
                                {
                                    sqlcmd.CommandText = "SELVARO_P_GetPikiraneVrednosti";
                                    sqlcmd.Connection = sconn;
                                    sqlcmd.CommandType = CommandType.StoredProcedure;
                                    SqlParameter pmin = new SqlParameter("minV", maxVersion);
                                    SqlParameter lrset = new SqlParameter("pIDs", SqlDbType.Structured);
                                    lrset.Value = dtblPIKID;
                                    sqlcmd.Parameters.Add(pmin);
                                    sqlcmd.Parameters.Add(lrset);
                                    if (maxVersion != null)
                                    {
                                        pmin.Value = maxVersion;
                                    }
                                    using (SqlDataReader reader = sqlcmd.ExecuteReader()) 
                                    {
                                        if (reader != null && reader.HasRows)
                                        {
                                            ret = true;

                                            int ff_paID = reader.GetOrdinal("paID");
                                            int ff_pikirano = reader.GetOrdinal("pikirano");
                                            int ff_verzija = reader.GetOrdinal("verzija");

                                            int tmpInt = 0;
                                            decimal tmpDec = 0;

                                            LinijaPorudzbineKomplet thisLpk = null;
                                            PikiranoStanje pms = null;
                                            while (reader.Read())
                                            {
                                                tmpInt = reader.GetInt32(ff_paID);
                                                // Rows for lines that are not in allLinesDict are
                                                // skipped.
                                                if (allLinesDict.TryGetValue(tmpInt, out thisLpk))
                                                {
                                                    tmpDec = reader.GetDecimal(ff_pikirano);

                                                    var sqlr = reader.GetSqlBytes(ff_verzija);
                                                    pms = new PikiranoStanje()
                                                    {
                                                        paID = tmpInt,
                                                        kolicina = tmpDec,
                                                        verzija = new byte[8],
                                                    };
                                                    // Copies the first 8 bytes of the version column
                                                    // into the new state.
                                                    sqlr.Read(0, pms.verzija, 0, 8);

                                                    // Reversing the bytes makes BitConverter on a
                                                    // little-endian machine read the version most
                                                    // significant byte first, so versions compare as
                                                    // numbers: bytes ending 01 00 read as 256 and beat
                                                    // bytes ending 00 FF, read as 255.
                                                    if (previousVersion == null || BitConverter.ToUInt64(previousVersion.Reverse().ToArray(), 0) < BitConverter.ToUInt64(pms.verzija.Reverse().ToArray(), 0)) { previousVersion = pms.verzija; }

                                                    thisLpk.pikirano = pms;

                                                    // Baskets are checked per matched row over sconn2.
                                                    proveriKorpe(thisLpk, sconn2);
                                                }
                                            }
                                        
                                        }
                                    }
                                }
                                sconn.Close(); sconn2.Close();
                            }
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                throw new Exception("Došlo je do problema prilikom pribavljanja stanja pikova. \n\r" + ex.Message, ex);
            }
            finally
            {
                if (trylock) { aer.Set(); }
            }

            return ret;
        }

        /// <summary>
        /// Compares the line's cached baskets with the database and reloads them only when
        /// something differs. The cached side is the number of baskets and the lowest of their
        /// versions. The database side is the PKversion and PLineCount outputs of a procedure, with
        /// a DBNull version taken as none.
        /// </summary>
        private void proveriKorpe(LinijaPorudzbineKomplet pkom, SqlConnection kon)
        {
            SQLRowVersion rbytevalCache = null;
            SQLRowVersion rbytevalRS = null;
            int linijaKorpaCount = 0;
            int linijaKorpaRSCount = 0;

            try
            {
                if (pkom.PZKorpe != null && pkom.PZKorpe.Count > 0)
                {
                    rbytevalCache = pkom.PZKorpe.Select(i => (SQLRowVersion)i.version).ToList().Min().bytevalue;
                    linijaKorpaCount = pkom.PZKorpe.Count();
                }

                using (SqlCommand sqlcmd2 = new SqlCommand())
                {
                    sqlcmd2.Connection = kon;
                    sqlcmd2.CommandType = CommandType.StoredProcedure;
                    sqlcmd2.CommandText = "SELVARO_P_GetKorpeVersionByPaID";

                    var parPaID = new SqlParameter("paID", pkom.porudzbinaRed.paID);
                    var parVersion = new SqlParameter("PKversion", SqlDbType.Timestamp);
                    var parLineCount = new SqlParameter("PLineCount", SqlDbType.Int);
                    parVersion.Direction = ParameterDirection.Output;
                    parLineCount.Direction = ParameterDirection.Output;

                    sqlcmd2.Parameters.Add(parPaID);
                    sqlcmd2.Parameters.Add(parVersion);
                    sqlcmd2.Parameters.Add(parLineCount);

                    sqlcmd2.ExecuteNonQuery();

                    rbytevalRS = parVersion.Value != DBNull.Value ? (byte[])parVersion.Value : null;
                    linijaKorpaRSCount = parLineCount.Value != null ? (int)parLineCount.Value : 0;
                }

                // Any difference in count or version triggers the reload; for example two cached
                // baskets against three in the database.
                if (linijaKorpaRSCount != linijaKorpaCount || rbytevalRS != rbytevalCache)
                {
                    using (SqlCommand sqlcmd2 = new SqlCommand())
                    {
                        sqlcmd2.Connection = kon;
                        sqlcmd2.CommandType = CommandType.StoredProcedure;
                        sqlcmd2.CommandText = "SELVARO_P_GetPorudzbineZadatkeLinijeKorpeByPaID";

                        var parPaID = new SqlParameter("paID", pkom.porudzbinaRed.paID);
                        sqlcmd2.Parameters.Add(parPaID);

                        using (SqlDataReader reader2 = sqlcmd2.ExecuteReader())
                        {
                            if (reader2.HasRows)
                            {
                                //uradi update
                                pkom.PZKorpe.Clear();

                                // Column ordinals are looked up once, before the rows are read.
                                int ff_kpID = reader2.GetOrdinal("kpID");
                                int ff_paID = reader2.GetOrdinal("paID");
                                int ff_stnID = reader2.GetOrdinal("stnID");
                                int ff_inkol = reader2.GetOrdinal("inkol");
                                int ff_outkol = reader2.GetOrdinal("outkol");
                                int ff_vreme = reader2.GetOrdinal("vreme");
                                int ff_version = reader2.GetOrdinal("version");

                                while (reader2.Read())
                                {
                                    var korpa = new PorudzbineZadaciLinijeKorpe()
                                    { 
                                        kpID = reader2.GetInt16(ff_kpID),
                                        paID = reader2.GetInt32(ff_paID),
                                        stnID = reader2.GetInt16(ff_stnID),
                                        inkol = reader2.GetDecimal(ff_inkol),
                                        outkol = reader2.GetDecimal(ff_outkol),
                                        vreme = reader2.GetDateTime(ff_vreme),
                                        version = !reader2.IsDBNull(ff_version) ? reader2.GetSqlBytes(ff_version).Buffer : null,

                                    };
                                    // The list holds the context's own baskets, so that changing or
                                    // removing one is saved: a tracked one is reloaded, a new one attached.
                                    var pracena = model.PorudzbineZadaciLinijeKorpe.Local.FirstOrDefault(i => i.kpID == korpa.kpID && i.paID == korpa.paID);
                                    // A basket the context already tracks is refreshed and used in
                                    // the list; one it does not track is attached as read.
                                    if (pracena != null) { model.Entry(pracena).Reload(); korpa = pracena; } else { model.PorudzbineZadaciLinijeKorpe.Attach(korpa); }
                                    pkom.PZKorpe.Add(korpa);

                                    // The change signal is raised once per row added.
                                    pkom.SignalKorpeChange();
                                }
                            }
                            else
                            {
                                // With no basket in the database, the list is cleared and signaled
                                // only when the cache held some, so a line that was already empty
                                // raises no signal.
                                if (rbytevalCache != null || linijaKorpaCount > 0)
                                {
                                    pkom.PZKorpe.Clear();
                                    pkom.SignalKorpeChange();
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds razlika to outkol of basket _korpaID on line paID; the result must stay between
        /// zero and inkol. Worked: with inkol 10 and outkol 4, razlika −5 gives −1 and is refused,
        /// 7 gives 11 and is refused, 3 gives 7 and is saved. Only the first loaded line with that
        /// paID is used.
        /// </summary>
        public Rezultat azurirajKorpu(int paID, decimal razlika, short? _korpaID)
        {
            Rezultat r = null;

            aer.WaitOne();
            try
            {
                if (allLines != null)
                {
                    var linije = allLines.Where(pk => pk.porudzbinaRed.paID == paID);
                    if (linije.Any())
                    {
                        var korpe = linije.FirstOrDefault().PZKorpe;
                        var korpa = korpe.Where(i => i.kpID == _korpaID).FirstOrDefault();
                        if (korpa != null)
                        {
                            decimal kolicina = korpa.outkol + razlika;
                            if (kolicina < decimal.Zero) { r = new Rezultat(Rezultat.statusiRezultata.nemaArtikalaUKorpi, "Neispravna količina artikala.", korpa); }
                            else if (kolicina > korpa.inkol) { r = new Rezultat(Rezultat.statusiRezultata.nemaArtikalaUKorpi, "U korpi nema dovoljno artikala.", korpa); }
                            else
                            {
                                // r is built before the save; if SaveChanges throws, the exception
                                // is wrapped and r is not returned.
                                r = new Rezultat(Rezultat.statusiRezultata.sveOK, "Korpa OK", korpa);
                                korpa.outkol = kolicina;
                                model.SaveChanges();
                            }
                        }
                        else { r = new Rezultat(Rezultat.statusiRezultata.artikalNePripadaPromeni, "Traženi artikal nije pronađen u korpi.", korpa); }
                    }
                    else { r = new Rezultat(Rezultat.statusiRezultata.artikalNePripadaPromeni, "Tražena linija nije pronađena."); }
                }
                else { r = new Rezultat(Rezultat.statusiRezultata.artikalNePripadaPromeni, "Tražena linija nije pronađena."); }
            }
            catch (Exception ex) { throw new Exception("Došlo je do problema prilikom ažuriranja količina u korpi. \n\r" + ex.Message, ex); }
            finally { aer.Set(); }

            return r;
        }

        /// <summary>
        /// Removes basket korpaID from every line of the loaded orders, both from the line's list
        /// and from the context, and deletes all of them with one save.
        /// </summary>
        public void deaktivirajkorpu(short korpaID)
        {
            aer.WaitOne();
            try
            {
                if (allLines != null)
                {
                    var pids = porudzbine.Keys.ToArray();

                    var linije = allLines.Where(pk => pids.Contains(pk.porudzbinaSig.pID));
                    if (linije.Any())
                    {
                        foreach (var linija in linije)
                        {
                            var korpa = linija.PZKorpe.Where(i => i.kpID == korpaID).FirstOrDefault();
                            if (korpa != null) { linija.PZKorpe.Remove(korpa); model.PorudzbineZadaciLinijeKorpe.Remove(korpa); }
                        }
                        model.SaveChanges();
                    }
                }
            }
            catch (Exception ex) { throw new Exception("Došlo je do problema prilikom ažuriranja količina u korpi. \n\r" + ex.Message, ex); }
            finally { aer.Set(); }
        }

        /// <summary>
        /// Releases all baskets of an order, found by its number, through a procedure run with the
        /// current credentials' stmodLogID; an unknown number gives a null pID, which is passed on
        /// as it is. Takes no lock and leaves the in-memory basket lists as they are.
        /// </summary>
        public void deaktivirajSvekorpe(string brojPorudzbine)
        {
            try
            {
                if (allLines != null)
                {
                    var pID = listNameToListID(brojPorudzbine);
                    model.SELVARO_P_RazveziKorpeBypID(pID, Authorization.credentials.stmodLogID);
                }
            }
            catch (Exception ex) { throw new Exception("Došlo je do problema prilikom deaktivacije korpi za listu " + brojPorudzbine + ". \n\r" + ex.Message, ex); }
        }

        /// <summary>
        /// Closes the orders when the dictionary exists, then disposes the context and the event;
        /// the disposing flag makes any later call do nothing.
        /// </summary>
        public void Dispose()
        {
            if(!disposing)
            {
                disposing = true;
                if (porudzbine != null) { closeOrders(); }
                model.Dispose();
                aer.Dispose();
            }
 
        }
    }
}

/*
 * Keeps a list of RadnikData rows, one per station row returned by the summary procedure, in step
 * with the database by calling stored procedures through MSWEntities. Each row gets its signed-in
 * user, active module, open documents and line progress. LoadData builds or refreshes the rows
 * and, for each one, processDokChanges rebuilds the document list when its version changes;
 * processLineChanges(pd, model) then works out line times, counts and percentages from the
 * documents' log IDs. processRadnikListChanges and the parameterless processLineChanges act as
 * polls: they compare version stamps held in the rows or in this manager's fields with the
 * database and redo only the work whose stamps changed. Documents must be loaded before line
 * state, because the line queries take their log IDs from Dokumenti.
 */
using BasicUtils;
using SolviTec.AAA;
using SolviTec.LogStateReports;
using SolviTec.Output_data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace SolviTec.LogStateReports
{
    public class PikerStanjeManager : RadniciStanjeManager
    {
        /// <summary>
        /// Row count and the three version stamps seen at the last list reload.
        /// processRadnikListChanges compares them with fresh values to decide whether to reload,
        /// and because countp starts null the first poll always reloads.
        /// </summary>
        int? countp;
        SQLRowVersion dasVp;
        SQLRowVersion dpsVp;
        SQLRowVersion dpmVp;

        public PikerStanjeManager()
        {
        }

        /// <summary>
        /// With refreshOnly false the list is rebuilt from scratch and line totals are loaded for
        /// all rows; with true, existing rows are matched by stnID and updated in place, and rows
        /// whose station the procedure no longer returns are removed.
        /// </summary>
        public override void LoadData(MSWEntities model, bool refreshOnly)
        {
            // Collects every row matched or created in this pass; after the loop, any row in the
            // list that is not here is removed.
            List<RadnikData> returnedRows = new List<RadnikData>();
            if (!refreshOnly)
            {
                // A full load starts from an empty list, so every result row becomes a new
                // RadnikData and no matching by stnID takes place.
                this._listaRadnika.Clear();
            }
            try
            {
                // Summary rows for terminal-type stations. Each row carries the station, sign-in
                // and module log IDs, with a separate version stamp for each part.
                foreach (MSW_REP_StaniceStanjeSummary_Result podatak in model.MSW_REP_StaniceStanjeSummary((short?)StaniceData.TIPOVISTANICA.MTERMINAL, (short?)2).ToList())
                {
                    RadnikData processingData = null;
                    if (refreshOnly)
                    {
                        // In refresh mode the first existing row with the same stnID is reused, so
                        // its documents and line state are kept when nothing changed.
                        processingData = this._listaRadnika.Where(
                            i => i.stnID == podatak.stnID).FirstOrDefault();
                    }
                    if (processingData == null)
                    {
                        processingData = new RadnikData();
                        this._listaRadnika.Add(processingData);
                    }
                    returnedRows.Add(processingData);
                    // Station fields are copied only when the station stamp differs from the one
                    // the row holds.
                    if (processingData.DasV != podatak.das_version)
                    {
                        processingData.NazivStanice = podatak.nazivStanice;
                        processingData.stnID = podatak.stnID;
                        processingData.stnACTlogID = podatak.stnACTlogID;
                        processingData.DasV = podatak.das_version;
                    }
                    //stkLogId
                    if (podatak.stkLogID.HasValue && processingData.DpsV != podatak.dps_version)
                    {
                        // Sign-in fields are taken when a sign-in log exists and its stamp
                        // differs, and they are cleared below when the stamp is null. A row with
                        // no sign-in log but a non-null stamp keeps its earlier values.
                        processingData.stkLogID = podatak.stkLogID;
                        processingData.Korisnik = podatak.uName;
                        processingData.UID = podatak.uID;
                        processingData.DpsV = podatak.dps_version;
                    }
                    else if (podatak.dps_version == null)
                    {
                        processingData.stkLogID = null;
                        processingData.Korisnik = null;
                        processingData.UID = null;
                        processingData.DpsV = null;
                    }
                    if (podatak.stmodLogID.HasValue && processingData.DpmV != podatak.dpm_version)
                    {
                        // Module fields follow the same pattern, except that clearing is keyed on
                        // a missing stmodLogID rather than on a null stamp. The logApModID set
                        // here decides which procedures processDokChanges and processLineChanges
                        // call.
                        processingData.stmodLogID = podatak.stmodLogID;
                        processingData.logApModID = podatak.logApModID;
                        processingData.NazivModula = podatak.nazivModula;
                        processingData.DpmV = podatak.dpm_version;
                    }
                    else if (!podatak.stmodLogID.HasValue)
                    {
                        processingData.stmodLogID = null;
                        processingData.logApModID = null;
                        processingData.NazivModula = null;
                        processingData.DpmV = null;
                    }
                    // Runs for every row, changed or not; in refresh mode it compares document
                    // versions itself and skips the rebuild when they match.
                    processDokChanges(processingData, model, refreshOnly);

                }
                // Rows not matched or created in this pass are dropped, so a refresh removes
                // stations the procedure no longer returns. ToList materializes the query first,
                // so the list is not changed while the query still reads it.
                foreach (RadnikData odjavljen in this._listaRadnika.Except(returnedRows).ToList())
                    this._listaRadnika.Remove(odjavljen);
                // loadAllLineStates is called only on a full load; a refresh does not touch line
                // state here.
                if (!refreshOnly)
                    loadAllLineStates(model);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Rebuilds pd.Dokumenti and pd.DokTitle from the closed-status document procedure that
        /// matches pd.logApModID. In refresh mode it first compares the database's latest document
        /// version for the module log with the highest DpdV the row holds, and does nothing when
        /// the two are equal.
        /// </summary>
        protected override void processDokChanges(RadnikData pd, MSWEntities model, bool refreshOnly)
        {
            bool doChanges = true;
            if (refreshOnly)
            {
                SQLRowVersion version = (SQLRowVersion)model.MSW_REP_DPD_version_by_stmodlogID(pd.stmodLogID).FirstOrDefault();
                // When the row has no document list the held version is null, so any non-null
                // database version forces a rebuild.
                SQLRowVersion heldVersion = pd.Dokumenti != null ? pd.Dokumenti.Where(
                    i => i.DpdV != null).Max(
                        i => i.DpdV) : null;

                doChanges = (version != heldVersion);
            }
            if (doChanges) {
                BindingList<PikerPristupDokumentu> dokumenti;
                // Each module kind calls its own procedure, passing that module's closed status
                // code and the row's module log ID.
                if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Odvajanje)
                {
                    ObjectResult<MSW_REP_DPD_Pikeri_SUM_Odvajanje_Result> podaci = model.MSW_REP_DPD_Pikeri_SUM_Odvajanje((short)StatusiEnum.ESTATPOR.Zatvoren, pd.stmodLogID);
                    dokumenti = new BindingList<PikerPristupDokumentu>();
                    foreach (MSW_REP_DPD_Pikeri_SUM_Odvajanje_Result p in podaci)
                    {
                        // An empty version value is stored as null, so it does not count as a real
                        // stamp in later comparisons.
                        PikerPristupDokumentu dok = new PikerPristupDokumentu()
                        {
                            DokLogID = p.dokLogID,
                            DokID = p.dokID,
                            DpdV = p.version != null && p.version.Length > 0 ? p.version : null,
                            vreme = p.vreme,
                            stModLogID = p.stmodLogID,
                            parentID = p.parentID,
                            BrojDokumenta = p.brojDokumenta
                        };
                        dokumenti.Add(dok);
                        // Dokumenti and DokTitle are reassigned on every row, so after the loop
                        // they hold the full list and a title made of all document numbers joined
                        // by commas; for example, numbers 12 and 15 give "12,15".
                        pd.Dokumenti = dokumenti;
                        pd.DokTitle = string.Join(",", pd.Dokumenti.Select(i => i.BrojDokumenta).ToArray());
                    }
                    // When the procedure returns no rows the fields become null rather than an
                    // empty list; the line code treats null as the no-documents case.
                    if (dokumenti.Count == 0)
                    {
                        dokumenti = null;
                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }
                }
                else if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Ulaganje)
                {
                    ObjectResult<MSW_REP_DPD_Pikeri_SUM_Ulaganje_Result> podaci = model.MSW_REP_DPD_Pikeri_SUM_Ulaganje((short)StatusiEnum.ESTATPRI.Zatvoren, pd.stmodLogID);
                    dokumenti = new BindingList<PikerPristupDokumentu>();
                    foreach (MSW_REP_DPD_Pikeri_SUM_Ulaganje_Result p in podaci)
                    {
                        PikerPristupDokumentu dok = new PikerPristupDokumentu()
                        {
                            DokLogID = p.dokLogID,
                            DokID = p.dokID,
                            DpdV = p.version != null && p.version.Length > 0 ? p.version : null,
                            vreme = p.vreme,
                            stModLogID = p.stmodLogID,
                            parentID = p.parentID,
                            BrojDokumenta = p.brojDokumenta,
                            BrojGrupeDokumenata = p.brojGrupeDokumenata,
                            IdGrupeDokumenata = p.priDobID
                        };
                        dokumenti.Add(dok);
                        pd.Dokumenti = dokumenti;
                        // Here the title lists each document group number once, so three documents
                        // in groups 7, 7 and 9 give "7,9".
                        pd.DokTitle = string.Join(",", pd.Dokumenti.Select(i => i.BrojGrupeDokumenata).Distinct().ToArray());
                    }
                    if (dokumenti.Count == 0)
                    {
                        dokumenti = null;
                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }
                }
                else if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Popis)
                {
                    ObjectResult<MSW_REP_DPD_Pikeri_SUM_Popis_Result> podaci = model.MSW_REP_DPD_Pikeri_SUM_Popis((short)StatusiEnum.ESTAPOP.Zatvoren, pd.stmodLogID);
                    dokumenti = new BindingList<PikerPristupDokumentu>();
                    foreach (MSW_REP_DPD_Pikeri_SUM_Popis_Result p in podaci)
                    {
                        PikerPristupDokumentu dok = new PikerPristupDokumentu()
                        {
                            DokLogID = p.dokLogID,
                            DokID = p.dokID,
                            DpdV = p.version != null && p.version.Length > 0 ? p.version : null,
                            vreme = p.vreme,
                            stModLogID = p.stmodLogID,
                            parentID = p.parentID,
                            BrojDokumenta = p.brojDokumenta
                        };
                        dokumenti.Add(dok);
                        pd.Dokumenti = dokumenti;
                        pd.DokTitle = string.Join(",", pd.Dokumenti.Select(i => i.BrojDokumenta).ToArray());
                    }
                    if (dokumenti.Count == 0)
                    {
                        dokumenti = null;
                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }
                }
                else
                {
                    // Any other module, or no module at all, leaves the row without documents.
                    pd.Dokumenti = null;
                    pd.DokTitle = null;
                }
            }
        }

        /// <summary>
        /// Computes one row's line state from the log IDs of its documents: first and last change
        /// times, version, line count and completion percentages. Returns false, leaving earlier
        /// values in place, when the module's summary procedure returns no row or the module is
        /// none of the three kinds. A row without documents has its line state cleared and returns
        /// true.
        /// </summary>
        protected override bool processLineChanges(RadnikData pd, MSWEntities model)
        {
            int percent = 100;
            bool ret = false;
            
            if (pd.Dokumenti != null)
            {
                int[] dokLogIDs = pd.Dokumenti.Where(
                    i => i.DokLogID.HasValue).Select(i => i.DokLogID.Value).ToArray();
                // The log IDs are passed to the procedures as one comma-separated string, for
                // example "101,102".
                string dokLogIDsString = dokLogIDs != null ? string.Join(",", dokLogIDs) : null;
                if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Odvajanje)
                {
                    MSW_REP_DML_Pikeri_SUM_Odvajanje_Result mdp = model.MSW_REP_DML_Pikeri_SUM_Odvajanje(dokLogIDsString).FirstOrDefault();
                    if (mdp != null)
                    {
                        pd.PoslednjaPromenaLinija = mdp.maxvr;
                        pd.PrvaPromenaLinija = mdp.minvr;
                        // Preostalo is pikirano divided by trazeno and scaled by percent. It is
                        // set to 0 when trazeno is 0, so no division by zero happens.
                        pd.Preostalo = mdp.trazeno != 0 ? mdp.pikirano / mdp.trazeno * percent : 0;
                        pd.LinijeV = mdp.verzija != null && mdp.verzija.Length > 0 ? mdp.verzija : null;
                        pd.LinijeCount = mdp.broj;
                        ret = true;
                    }
                }
                else if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Ulaganje)
                {
                    var sumRows = model.MSW_REP_DML_Pikeri_SUM_Ulaganje(dokLogIDsString, pd.stnID).ToList();
                    // The total procedure supplies ulozeno and maxul, which are the denominators
                    // for Preostalo and SubPreostalo below.
                    var totalRows = model.MSW_REP_DML_Pikeri_TOTAL_Prijem(dokLogIDsString);
                    MSW_REP_DML_Pikeri_SUM_Ulaganje_Result mdp = sumRows.FirstOrDefault();
                    if (mdp != null)
                    {
                        decimal? total = null;
                        decimal? totalSub = null;
                        MSW_REP_DML_Pikeri_TOTAL_Prijem_Result totalPodaci = totalRows.FirstOrDefault();
                        if (totalPodaci != null)
                        {
                            total = totalPodaci.ulozeno;
                            totalSub = totalPodaci.maxul;
                        }
                        pd.PoslednjaPromenaLinija = mdp.maxvreme;
                        pd.PrvaPromenaLinija = mdp.minvreme;
                        // Both values must be present and positive; otherwise the share is 0. For
                        // example, 30 placed out of a total of 120 gives 30 / 120 * 100 = 25.
                        if (total != null && mdp.ulozeno != null && total.Value > 0 && mdp.ulozeno.Value > 0)
                        {
                            pd.Preostalo = mdp.ulozeno / total * percent;
                        }
                        else
                        {
                            pd.Preostalo = 0;
                        }
                        // The same ratio is taken against maxul; with maxul 60 and 30 placed,
                        // SubPreostalo is 50.
                        if (totalSub != null && mdp.ulozeno != null && totalSub.Value > 0 && mdp.ulozeno.Value > 0)
                        {
                            pd.SubPreostalo = mdp.ulozeno / totalSub * percent;
                        }
                        else
                        {
                            pd.SubPreostalo = 0;
                        }
                        pd.LinijeV = mdp.verzija != null && mdp.verzija.Length > 0 ? mdp.verzija : null;
                        pd.LinijeCount = mdp.broj;
                        ret = true;
                    }
                }
                else if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Popis)
                {
                    var sumRows = model.MSW_REP_DML_Pikeri_SUM_Popis(dokLogIDsString, pd.stnID).ToList();
                    var totalRows = model.MSW_REP_DML_Pikeri_TOTAL_Popis(dokLogIDsString);
                    MSW_REP_DML_Pikeri_SUM_Popis_Result mdp = sumRows.FirstOrDefault();
                    if (mdp != null)
                    {
                        decimal? total = null;
                        var totalPodaci = totalRows.FirstOrDefault();
                        // LinijeCount is taken from the sum row only when a total row exists;
                        // otherwise it is set to 0.
                        if (totalPodaci != null)
                        {
                            total = totalPodaci.maxpopisano;
                            pd.LinijeCount = mdp.broj;
                        }
                        else
                        {
                            pd.LinijeCount = 0;
                        }
                        pd.PoslednjaPromenaLinija = mdp.maxvreme;
                        pd.PrvaPromenaLinija = mdp.minvreme;
                        if (total != null && mdp.popisano != null && total.Value > 0 && mdp.popisano.Value > 0)
                        {
                            pd.Preostalo = mdp.popisano / total * percent;
                        }
                        else
                        {
                            // Unlike the other modules, Popis leaves the share null when it cannot
                            // be computed, and SubPreostalo is always null for this module.
                            pd.Preostalo = null;
                        }
                        pd.SubPreostalo = null;
                        pd.LinijeV = mdp.verzija != null && mdp.verzija.Length > 0 ? mdp.verzija : null;
                        ret = true;
                    }
                }
            }
            else
            {
                // Without documents every line field is cleared, and the call counts as a change.
                pd.PoslednjaPromenaLinija = null;
                pd.PrvaPromenaLinija = null;
                pd.Preostalo = null;
                pd.SubPreostalo = null;
                pd.LinijeV = null;
                pd.LinijeCount = null;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Polls the station-list version stamps and reloads the list in refresh mode when the list
        /// size or any stamp differs from the values stored at the last reload. Returns true only
        /// when it reloaded; if the procedure returns no row, nothing is reloaded.
        /// </summary>
        protected override bool processRadnikListChanges(MSWEntities model)
        {
            bool ret = false;
            MSW_REP_PromeneListeStanica_Result mprlsr = model.MSW_REP_PromeneListeStanica().FirstOrDefault();
            if (mprlsr != null)
            {
                SQLRowVersion dasV = mprlsr.dasV;
                SQLRowVersion dpsV = mprlsr.dpsV;
                SQLRowVersion dpmV = mprlsr.dpmV;
                // The count is read before the reload, and it is this pre-reload count that gets
                // stored in countp.
                int? counto = _listaRadnika.Count();
                if (counto != this.countp || dasVp != dasV || dpsVp != dpsV || dpmVp != dpmV)
                {
                    this.LoadData(model, refreshOnly: true);
                    ret = true;
                    dasVp = dasV;
                    dpsVp = dpsV;
                    dpmVp = dpmV;
                    this.countp = counto;
                }
            }
            return ret;
        }

        /// <summary>
        /// Polls every row: it refreshes the row's documents, then finds the rows whose lines
        /// changed and recomputes only those. Returns the result of the last processLineChanges
        /// call, or false when no row changed.
        /// </summary>
        protected override bool processLineChanges(MSWEntities model)
        {
            bool ret = false;
            List<RadnikData> changed = new List<RadnikData>();
            foreach (RadnikData pd in _listaRadnika)
            {
                processDokChanges(pd, model, true);
                if (pd.Dokumenti != null)
                {
                    // Duplicate IDs are removed before they are joined for the version query.
                    int[] dokLogIDs = pd.Dokumenti.Where(
                        i => i.DokLogID.HasValue).Select(i => i.DokLogID.Value).Distinct().ToArray();
                    if (dokLogIDs != null && dokLogIDs.Length > 0)
                    {
                        var pver = (SQLRowVersion)model.MSW_REP_DML_MAXv(string.Join(",", dokLogIDs)).FirstOrDefault();
                        // A maximum line version newer than the held LinijeV marks the row as
                        // changed.
                        if (pver != null && pver > pd.LinijeV)
                        {
                            changed.Add(pd);
                            // For Ulaganje and Popis, every row of the same module is recomputed
                            // along with this one.
                            if (pd.logApModID.HasValue && pd.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Ulaganje)
                                changed.AddRange(this._listaRadnika.Where(i => i.logApModID.HasValue && i.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Ulaganje));
                            else if (pd.logApModID.HasValue && pd.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Popis)
                                changed.AddRange(this._listaRadnika.Where(i => i.logApModID.HasValue && i.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Popis));
                        }
                    }
                }
                else
                {
                    // A row that has lost its documents but still shows lines is marked so that
                    // processLineChanges clears it. Once cleared its LinijeCount is null, so it is
                    // not marked again.
                    if (pd.LinijeCount != null && pd.LinijeCount > 0)
                    {
                        changed.Add(pd);
                        if (pd.logApModID.HasValue && pd.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Ulaganje)
                            changed.AddRange(this._listaRadnika.Where(i => i.logApModID.HasValue && i.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Ulaganje));
                        else if (pd.logApModID.HasValue && pd.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Popis)
                            changed.AddRange(this._listaRadnika.Where(i => i.logApModID.HasValue && i.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Popis));
                    }
                }

            }
            // The module-wide additions can add the same row several times; grouping by stnID
            // keeps the first entry for each station, so each station is recomputed once.
            changed = changed.GroupBy(i => i.stnID).Select(i => i.First()).ToList();
            foreach (RadnikData pd in changed)
            {
                // ret is overwritten on each pass, so only the last row's result is returned.
                ret = processLineChanges(pd, model);                
            }
            changed.Clear();
            changed = null;
            return ret;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}

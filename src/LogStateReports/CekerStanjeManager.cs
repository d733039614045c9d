/*
 * Keeps a list of rows for computer-type stations in step with the database, using SQL row
 * versions to decide which parts of each row to reload. processRadnikListChanges compares the list
 * count and three summary versions with the values saved on its previous call, and runs a refresh
 * LoadData when any of them differ. LoadData copies station, worker and module fields only when
 * that part's version changed, then calls processDokChanges to rebuild the issue or receipt
 * documents. processLineChanges(model) picks the rows whose lines changed and recomputes their
 * progress one row at a time; a change on one receipt row recomputes every receipt row. All
 * methods share _listaRadnika and the saved versions and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BasicUtils;
using BasicUtils.WPF.MswReporting;
using BasicUtils.WPF;
using System.Interactivity.Tools;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data;

namespace SolviTec.LogStateReports
{
    public class CekerStanjeManager : RadniciStanjeManager
    {
        public CekerStanjeManager() : base() 
        { }
        
        /// <summary>
        /// Count and versions saved from the last processRadnikListChanges call that triggered a
        /// reload; countp starts null, so the first call that gets a summary row always reloads.
        /// </summary>
        int? countp;
        SQLRowVersion dasVp; //stacioa
        SQLRowVersion dpsVp; //radnik stanice
        SQLRowVersion dpmVp; //modul stanice (i indirektno archline moguca promena

        public override void LoadData(MSWEntities model, bool refreshOnly)
        {
	// A full load clears the list and rebuilds it; a refresh keeps rows and matches them by
	// station id, and drops those whose station is no longer returned.
	if (!refreshOnly)
	{
		_listaRadnika.Clear();
	}
	
	try
	{
		var pd = model.MSW_REP_StaniceStanjeSummary((short)StaniceData.TIPOVISTANICA.RACUNAR, (short)1).ToList();

		foreach (var podatak in pd)
		{

			RadnikData ret = null;

			if (refreshOnly)
			{
				// A refresh reuses the row with the same station id; if none exists, a new row is
				// appended.
				ret = _listaRadnika.Where((i) => i.stnID == podatak.stnID).FirstOrDefault();
			}

			if (ret == null)
			{
				ret = new RadnikData();
				_listaRadnika.Add(ret);
			}

			#region dasv promene
			// Station fields are copied only when the stored station version differs from the
			// returned one, so an unchanged row keeps its values on refresh.
			if (ret.DasV != podatak.das_version)
			{
				ret.NazivStanice = podatak.nazivStanice;
				ret.stnID = podatak.stnID;
				ret.stnACTlogID = podatak.stnACTlogID;
				ret.DasV = podatak.das_version;
			}
			#endregion

			#region dpsv promene
			// Worker fields are copied when a worker log exists and its version changed, and
			// cleared when the version is null; with a null stkLogID but a non-null version,
			// nothing changes.
			if (podatak.stkLogID != null && ret.DpsV != podatak.dps_version)
			{
				ret.stkLogID = podatak.stkLogID;
				ret.Korisnik = podatak.uName;
				ret.UID = podatak.uID;
				ret.DpsV = podatak.dps_version;
			}
			else
				if (podatak.dps_version == null)
				{
					ret.stkLogID = null;
					ret.Korisnik = null;
					ret.UID = null;
					ret.DpsV = null;
				}
			#endregion

			#region dpmv promene

			// Unlike the worker block, clearing here depends on stmodLogID being null, not on the
			// version.
			if (podatak.stmodLogID != null && ret.DpmV != podatak.dpm_version)
			{
				ret.stmodLogID = podatak.stmodLogID;
				ret.logApModID = podatak.logApModID;
				ret.NazivModula = podatak.nazivModula;
				ret.DpmV = podatak.dpm_version;
			}
			else
				if (podatak.stmodLogID == null)
				{
					ret.stmodLogID = null;
					ret.logApModID = null;
					ret.NazivModula = null;
					ret.DpmV = null;
				}
			#endregion
			// Runs after the module fields are set, because processDokChanges reads stmodLogID and
			// logApModID.
			processDokChanges(ret, model,refreshOnly);
		}
		// ToList takes a snapshot before removing, since a List cannot be changed while it is
		// being enumerated.
		foreach (var odjavljen in _listaRadnika.Where(i => !pd.Any(p => p.stnID == i.stnID)).ToList())
			_listaRadnika.Remove(odjavljen);

		if (!refreshOnly)
		{
			// Only a full load recomputes line states for all rows; refreshes rely on
			// processLineChanges.
			loadAllLineStates(model);
		}

	}
	catch (Exception exc)
	{
		throw exc;
	}
}

/// <summary>
/// On refresh, documents are rebuilt only when the newest document version in the database differs
/// from the highest DpdV held on the row; a full load always rebuilds.
/// </summary>
protected override void processDokChanges(RadnikData pd, MSWEntities model, bool refreshOnly)
{
	bool needs_change = true;

	if (refreshOnly)
	{


		var pdok = model.MSW_REP_DPD_version_by_stmodlogID(pd.stmodLogID).FirstOrDefault();

		// Only an 8-byte value is treated as a row version; anything else counts as null.
		SQLRowVersion newDokV = pdok != null && pdok.Length == 8 ? (SQLRowVersion)pdok : null;

		// Null when the row has no documents, so if the database also returns nothing, both sides
		// are null and nothing is rebuilt.
		SQLRowVersion oldDokV = pd.Dokumenti != null ? pd.Dokumenti.Where((i) => i.DpdV != null).Max((i) => i.DpdV) : null;

		needs_change = (newDokV != oldDokV);

	}

	if (needs_change)
	{


		if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Izdavanje)
		{
			var dokDets = model.MSW_REP_DPD_Cekeri_SUM_Izdavanje((short)StatusiEnum.ESTATPOR.Zatvoren, pd.stmodLogID);
			BindingList<PikerPristupDokumentu> dokumenti = new BindingList<PikerPristupDokumentu>();

			foreach (var v in dokDets)
			{
				PikerPristupDokumentu ppd = new PikerPristupDokumentu()
				{
					DokLogID = v.dokLogID,
					DokID = v.dokID,
					DpdV = v.version,
					vreme = v.vreme,
					stModLogID = v.stmodLogID,
					parentID = v.parentID,
					BrojDokumenta = v.brojDokumenta
				};
				dokumenti.Add(ppd);
				// Assigned on each pass, so after the loop the title joins every document number,
				// for example "A1,A2".
				pd.Dokumenti = dokumenti;
				pd.DokTitle = string.Join(",",
					pd.Dokumenti.Select((i) => i.BrojDokumenta).ToArray());

			}
			// An empty result sets the documents to null, and processLineChanges then treats the
			// row as having no lines.
			if (dokumenti.Count == 0)
			{
				dokumenti = null;
				pd.Dokumenti = null;
				pd.DokTitle = null;

			}
		}
		else
			if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Prijem)
			{
				var dokDets = model.MSW_REP_DPD_Cekeri_SUM_Prijem((short)StatusiEnum.ESTATPRI.Zatvoren, pd.stmodLogID);
				BindingList<PikerPristupDokumentu> dokumenti = new BindingList<PikerPristupDokumentu>();

				foreach (var v in dokDets)
				{
					PikerPristupDokumentu ppd = new PikerPristupDokumentu()
					{
						DokLogID = v.dokLogID,
						DokID = v.dokID,
						DpdV = v.version,
						vreme = v.vreme,
						stModLogID = v.stmodLogID,
						parentID = v.parentID,
						BrojDokumenta = v.brojDokumenta,
						BrojGrupeDokumenata = v.brojGrupeDokumenata,
						IdGrupeDokumenata = v.priDobID
						
					};
					dokumenti.Add(ppd);
					pd.Dokumenti = dokumenti;
					// Receipt titles use distinct group numbers, so several documents in one group
					// give a single entry.
					pd.DokTitle = string.Join(",",
						pd.Dokumenti.Select((i) => i.BrojGrupeDokumenata).Distinct().ToArray());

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
				// Other module types carry no documents.
				pd.Dokumenti = null;
				pd.DokTitle = null;
			}

	}
}


protected override bool processLineChanges(RadnikData pd, MSWEntities model)
{
	int percent = 100;
	bool hasChanges = false;
	if (pd.Dokumenti != null)
	{
		// Documents without a log id are skipped; ids 12 and 15 are passed as "12,15".
		int[] logdokIDs = pd.Dokumenti.Where((i) => i.DokLogID != null).Select((i) => (int)i.DokLogID).ToArray();

		string dids = string.Join(",", logdokIDs);

		if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Izdavanje)
		{
			var resultq = model.MSW_REP_DML_Cekeri_SUM_Izdavanje(dids).FirstOrDefault();
			// If no result comes back, or odvojeno or minvr is null, the row keeps its old values
			// and false is returned.
			if (resultq != null)
			{
				if (resultq.odvojeno != null)
				{
					if (resultq.minvr != null)
					{


						pd.PoslednjaPromenaLinija = resultq.maxvr;
						pd.PrvaPromenaLinija = resultq.minvr;



						//reset stanja
						// Nothing requested gives 0, as in the receiving branch below.
						pd.Preostalo = resultq.trazeno != 0 ? resultq.odvojeno / resultq.trazeno : 0;
						pd.Preostalo *= percent;
						pd.LinijeV = resultq.verzija;
						pd.LinijeCount = resultq.broj;

						hasChanges = true;
					}
				}
			}
		}
		else
			if (pd.logApModID == (short)DnevnikTipoviModula.TIPOVIMODULA.Prijem)
			{

				// The per-station query gives this row's times and received amount; the total
				// query gives the totals across all the ids.
				var dokDets = model.MSW_REP_DML_Cekeri_SUM_Prijem(dids, pd.stnID).ToList();

				var DokDetsTotal = model.MSW_REP_DML_Cekeri_TOTAL_Prijem(dids);

				var rez = dokDets.FirstOrDefault();

				if (rez != null)
				{

					var resDP = DokDetsTotal.FirstOrDefault();

					decimal? tot = resDP.primljeno;
					decimal? maxpr = resDP.maxpr;
					decimal? pot = resDP.potrebno;

					pd.PoslednjaPromenaLinija = rez.maxvreme;
					pd.PrvaPromenaLinija = rez.minvreme;

					// For example, a total received of 30 against 40 needed gives 0.75, which
					// becomes 75; a null or non-positive value gives 0.
					if (tot != null && pot != null && tot > 0 && pot > 0)//ukupne
						{
							pd.Preostalo = tot / pot;
							pd.Preostalo *= percent;

						}
						else
						{
							pd.Preostalo = 0;
						}

					// Measures this row's received amount against maxpr from the totals query, in
					// the same way.
					if (rez.primljeno != null && maxpr != null && rez.primljeno > 0 && maxpr > 0)//trenutna maksimalna pri tekucoj putanji
						{
							pd.SubPreostalo = rez.primljeno / maxpr;
							pd.SubPreostalo *= percent;
						}
						else
						{
							pd.SubPreostalo = 0;
						}

					// The receipt branch does not update LinijeCount.
					pd.LinijeV = rez.version;
					hasChanges = true;
				}
			}
	}
	else
	{
		// A row without documents has all its line fields cleared, and this counts as a change.
		pd.PoslednjaPromenaLinija = null;
		pd.PrvaPromenaLinija = null;

		pd.Preostalo = null;
		pd.SubPreostalo = null;
		pd.LinijeV = null;

		pd.LinijeCount = null;
		hasChanges = true;
	}


	return hasChanges;
}

protected override bool processRadnikListChanges(MSWEntities model)
{
	//parametri po kojima se snima i detektuje promena
	bool ret = false;

	var pd = model.MSW_REP_PromeneListeStanica().FirstOrDefault();
	if (pd != null)
	{

		SQLRowVersion dasV = pd.dasV == null ? null : (SQLRowVersion)pd.dasV;
		SQLRowVersion dpsV = pd.dpsV == null ? null : (SQLRowVersion)pd.dpsV;
		SQLRowVersion dpmV = pd.dpmV == null ? null : (SQLRowVersion)pd.dpmV;

		// Counted before the reload, and saved as countp only when a reload happens.
		int? count = _listaRadnika.Count();


		if (count != countp || dasV != dasVp || dpsV != dpsVp || dpmV != dpmVp)
		{

			LoadData(model, true);

			ret = true;

			// The new versions are saved only after a reload, so a failed LoadData leaves the old
			// values and a later call tries again.
			dasVp = dasV;
			dpsVp = dpsV;
			dpmVp = dpmV;
			countp = count;
		}
	}

	return ret;
}

protected override bool processLineChanges(MSWEntities model)
{
	//vrati se sve sto moze da je sa promenama:
	bool ret = false;
	List<RadnikData> _changedRD = new List<RadnikData>();

	//svi naslovi pikera za promene

	foreach (var item in _listaRadnika)
	{

		// Document lists are refreshed first, so the line check below sees the current document
		// ids.
		processDokChanges(item, model,true);

		if (item.Dokumenti != null)
		{

			int[] logdokIDs = item.Dokumenti.Where((i) => i.DokLogID != null).Select((i) => (int)i.DokLogID).Distinct().ToArray();

			if (logdokIDs != null && logdokIDs.Length > 0)
			{

				SQLRowVersion _maxLogDokmodV = model.MSW_REP_DML_MAXv(string.Join(",", logdokIDs)).FirstOrDefault();
				if (_maxLogDokmodV != null)
				{
					// The row is marked only when the newest line version for its documents is
					// above the version saved by the last recompute.
					if (_maxLogDokmodV > item.LinijeV)
					{

						_changedRD.Add(item);
						if(item.logApModID != null)
						{ 
							if(item.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Prijem)
							{
								//ako se menjaju linije kod prijema dodaju se svi moduli prijema kako bi se njihovo stanje 
								//rekalkulisalo jer je reakcija zavisna od stanja linija svih modula pikera
								_changedRD.AddRange(_listaRadnika.Where(i => i.logApModID != null && i.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Prijem));
							}

						}
					}
				}
			}
		}
		else
		{
			//ako je pikovao stalno a izbrisu mu se svi podaci kako bi ga reset
			if (item.LinijeCount != null)
			{
				// A row that had lines but now has no documents is recomputed, so its line fields
				// get cleared.
				if (item.LinijeCount > 0)
				{

					_changedRD.Add(item);
					
					if(item.logApModID != null)
					{ 
						if(item.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Prijem)
						{
							//ako se menjaju linije kod prijema dodaju se svi moduli prijema kako bi se njihovo stanje 
							//rekalkulisalo jer je reakcija zavisna od stanja linija svih modula pikera
							_changedRD.AddRange(_listaRadnika.Where(i => i.logApModID != null && i.logApModID.Value == (short)DnevnikTipoviModula.TIPOVIMODULA.Prijem));
						}

					}
				}
			}
		}
	}

	// Keeps one entry per station id, so a row added both on its own and by the receipt expansion
	// is recomputed only once.
	_changedRD = _changedRD.GroupBy((i) => i.stnID).Select((i) => i.First()).ToList();

	foreach (var item in _changedRD)
	{
		// The call comes before || so that it runs for every row even after ret becomes true.
		ret = processLineChanges(item, model) || ret;
	}

	_changedRD.Clear();
	_changedRD = null;

	return ret;

}


public override void Dispose()
{
	base.Dispose();
}
		
    }
}

/*
 * Gives the application its Entity Framework 6 database context, with one DbSet per mapped table
 * or view and one wrapper per stored procedure. Each wrapper turns its nullable arguments into
 * named ObjectParameters, sending a typed NULL for a null argument. It passes the caller's own
 * ObjectParameters through untouched and runs the procedure with ExecuteFunction. Calls without a
 * result set return a count, and the caller reads outputs from the ObjectParameters it supplied.
 * Report calls return an ObjectResult to enumerate.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace SolviTec
{
    public partial class MSWEntities : DbContext
    {
        /// <summary>
        /// Passes the argument straight to DbContext, which accepts either a full connection string
        /// or a name=... reference. Because of OnModelCreating below, it must be one that carries
        /// Entity Framework model metadata, not a plain database connection string.
        /// </summary>
        public MSWEntities(string connectionString)
            : base(connectionString)
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when it would build the model by Code First
            // conventions. Throwing here stops that, so a connection string without model metadata
            // fails at first use instead of producing a mapping inferred from these classes.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each set below is queried with LINQ, and its results are tracked for SaveChanges by
        /// default. A set's mapping, including its key columns, comes from the model metadata, not
        /// from the entity classes.
        /// </summary>
        public virtual DbSet<Artikli> Artikli { get; set; }
        public virtual DbSet<BarKodovi> BarKodovi { get; set; }
        public virtual DbSet<MSW_VW_PrijemiKomplet> MSW_VW_PrijemiKomplet { get; set; }
        public virtual DbSet<MSW_VW_Stanice_Popisi> MSW_VW_Stanice_Popisi { get; set; }
        public virtual DbSet<MSW_VW_ZadaciKomplet> MSW_VW_ZadaciKomplet { get; set; }
        public virtual DbSet<Palete> Palete { get; set; }
        public virtual DbSet<PaleteSkidanja> PaleteSkidanja { get; set; }
        public virtual DbSet<Popisi> Popisi { get; set; }
        public virtual DbSet<PopisiLinijeZadaci> PopisiLinijeZadaci { get; set; }
        public virtual DbSet<PopisiStanice> PopisiStanice { get; set; }
        public virtual DbSet<PorudzbineHederi> PorudzbineHederi { get; set; }
        public virtual DbSet<PorudzbineRazmena> PorudzbineRazmena { get; set; }
        public virtual DbSet<PorudzbineSignalling> PorudzbineSignalling { get; set; }
        public virtual DbSet<PorudzbineZadaciLinije> PorudzbineZadaciLinije { get; set; }
        public virtual DbSet<PorudzbineZadaciLinijeKorpe> PorudzbineZadaciLinijeKorpe { get; set; }
        public virtual DbSet<PrijemiHederi> PrijemiHederi { get; set; }
        public virtual DbSet<PrijemiLocks> PrijemiLocks { get; set; }
        public virtual DbSet<PrijemiRazmena> PrijemiRazmena { get; set; }
        public virtual DbSet<PrijemiSignalling> PrijemiSignalling { get; set; }
        public virtual DbSet<PrijemiStanice> PrijemiStanice { get; set; }
        public virtual DbSet<SELVARO_VW_PorudzbineKomplet> SELVARO_VW_PorudzbineKomplet { get; set; }
        public virtual DbSet<SELVARO_VW_PrijemiDeklaracije> SELVARO_VW_PrijemiDeklaracije { get; set; }
        public virtual DbSet<SELVARO_VW_Stanice_Prijemi> SELVARO_VW_Stanice_Prijemi { get; set; }
        public virtual DbSet<SELVARO_VW_Ulaganja> SELVARO_VW_Ulaganja { get; set; }
        public virtual DbSet<SELVARO_VW_Ulaganja_DML> SELVARO_VW_Ulaganja_DML { get; set; }
        public virtual DbSet<Stanice> Stanice { get; set; }
        public virtual DbSet<vNAV_PorudzbineHederi> vNAV_PorudzbineHederi { get; set; }
        public virtual DbSet<vNAV_PorudzbineLinije> vNAV_PorudzbineLinije { get; set; }
        public virtual DbSet<vNAV_PorudzbineStatusi> vNAV_PorudzbineStatusi { get; set; }
        public virtual DbSet<vNAV_PrijemHederi> vNAV_PrijemHederi { get; set; }
        public virtual DbSet<vNAV_PrijemiLinije> vNAV_PrijemiLinije { get; set; }
        public virtual DbSet<vNAV_PrijemiStatusi> vNAV_PrijemiStatusi { get; set; }
        public virtual DbSet<vNedostajuciArtikli> vNedostajuciArtikli { get; set; }
    
        /// <summary>
        /// Sends the station GUID and type as inputs and hands the four caller-built
        /// ObjectParameters through unchanged, so stnID, computerName, nazivStanice and stnACTlogID
        /// are read from their Value after the call. The type is a byte here, so a short value such
        /// as SifarnikTipStanice.prelaz (2) must be cast to byte before it is passed.
        /// </summary>
        public virtual int AuthStanicu(Nullable<System.Guid> stationGUID, Nullable<byte> sttpID, ObjectParameter stnID, ObjectParameter computerName, ObjectParameter nazivStanice, ObjectParameter stnACTlogID)
        {
            // A null GUID still becomes a parameter, typed as Guid with no value, so the procedure
            // receives NULL instead of the parameter being left out. Every argument in this class
            // is handled this way.
            var stationGUIDParameter = stationGUID.HasValue ?
                new ObjectParameter("stationGUID", stationGUID) :
                new ObjectParameter("stationGUID", typeof(System.Guid));

            var sttpIDParameter = sttpID.HasValue ?
                new ObjectParameter("sttpID", sttpID) :
                new ObjectParameter("sttpID", typeof(byte));

            // ExecuteFunction matches parameters by name to the function import, so each name
            // string must equal the import's parameter name. The int it returns is the
            // rows-affected count, not the procedure's own RETURN value.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("AuthStanicu", stationGUIDParameter, sttpIDParameter, stnID, computerName, nazivStanice, stnACTlogID);
        }
    
        /// <summary>
        /// Sends the station ID, computer name and station name as plain inputs and has no output
        /// parameter, so the rows-affected count is the only result.
        /// </summary>
        public virtual int StationNameChange(Nullable<short> stnID, string computerName, string nazivStanice)
        {
            var stnIDParameter = stnID.HasValue ?
                new ObjectParameter("stnID", stnID) :
                new ObjectParameter("stnID", typeof(short));

            // Strings use a null test instead of HasValue, so an empty string is not null and goes
            // through as a value, while null goes as NULL.
            var computerNameParameter = computerName != null ?
                new ObjectParameter("computerName", computerName) :
                new ObjectParameter("computerName", typeof(string));

            var nazivStaniceParameter = nazivStanice != null ?
                new ObjectParameter("nazivStanice", nazivStanice) :
                new ObjectParameter("nazivStanice", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("StationNameChange", stnIDParameter, computerNameParameter, nazivStaniceParameter);
        }
    
        /// <summary>
        /// Takes stnID and stnACTlogID, the names that AuthStanicu fills as outputs, plus the
        /// caller's logoutOK ObjectParameter, whose Value holds whatever the procedure writes back
        /// once the call returns.
        /// </summary>
        public virtual int DeauthStanicu(Nullable<short> stnID, Nullable<int> stnACTlogID, ObjectParameter logoutOK)
        {
            var stnIDParameter = stnID.HasValue ?
                new ObjectParameter("stnID", stnID) :
                new ObjectParameter("stnID", typeof(short));

            var stnACTlogIDParameter = stnACTlogID.HasValue ?
                new ObjectParameter("stnACTlogID", stnACTlogID) :
                new ObjectParameter("stnACTlogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("DeauthStanicu", stnIDParameter, stnACTlogIDParameter, logoutOK);
        }
    
        /// <summary>
        /// Sends the GUID, computer name, station name and station type, and passes the caller's
        /// stnID ObjectParameter through. As in AuthStanicu, the type is a byte, while
        /// StationNameChange and DeauthStanicu take stnID as a short.
        /// </summary>
        public virtual int ZavediNovuStanicu(Nullable<System.Guid> stationGUID, string computerName, string nazivStanice, Nullable<byte> sttpID, ObjectParameter stnID)
        {
            var stationGUIDParameter = stationGUID.HasValue ?
                new ObjectParameter("stationGUID", stationGUID) :
                new ObjectParameter("stationGUID", typeof(System.Guid));

            var computerNameParameter = computerName != null ?
                new ObjectParameter("computerName", computerName) :
                new ObjectParameter("computerName", typeof(string));

            var nazivStaniceParameter = nazivStanice != null ?
                new ObjectParameter("nazivStanice", nazivStanice) :
                new ObjectParameter("nazivStanice", typeof(string));

            var sttpIDParameter = sttpID.HasValue ?
                new ObjectParameter("sttpID", sttpID) :
                new ObjectParameter("sttpID", typeof(byte));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("ZavediNovuStanicu", stationGUIDParameter, computerNameParameter, nazivStaniceParameter, sttpIDParameter, stnID);
        }
    
        /// <summary>
        /// Sends login, phash, privID and stnACTlogID as inputs, and uID, ime and stkLogID are
        /// caller-built ObjectParameters read back after the call. This method hashes nothing
        /// itself: phash goes to the procedure exactly as given.
        /// </summary>
        public virtual int AuthUser(string login, string phash, Nullable<byte> privID, Nullable<int> stnACTlogID, ObjectParameter uID, ObjectParameter ime, ObjectParameter stkLogID)
        {
            var loginParameter = login != null ?
                new ObjectParameter("login", login) :
                new ObjectParameter("login", typeof(string));

            var phashParameter = phash != null ?
                new ObjectParameter("phash", phash) :
                new ObjectParameter("phash", typeof(string));

            var privIDParameter = privID.HasValue ?
                new ObjectParameter("privID", privID) :
                new ObjectParameter("privID", typeof(byte));

            var stnACTlogIDParameter = stnACTlogID.HasValue ?
                new ObjectParameter("stnACTlogID", stnACTlogID) :
                new ObjectParameter("stnACTlogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("AuthUser", loginParameter, phashParameter, privIDParameter, stnACTlogIDParameter, uID, ime, stkLogID);
        }
    
        /// <summary>
        /// Takes uID and stkLogID, the names that AuthUser fills as outputs, plus stnACTlogID,
        /// which AuthStanicu fills. logoutOK is the caller's ObjectParameter for the reply.
        /// </summary>
        public virtual int DeauthUser(Nullable<short> uID, Nullable<int> stkLogID, Nullable<int> stnACTlogID, ObjectParameter logoutOK)
        {
            var uIDParameter = uID.HasValue ?
                new ObjectParameter("uID", uID) :
                new ObjectParameter("uID", typeof(short));

            var stkLogIDParameter = stkLogID.HasValue ?
                new ObjectParameter("stkLogID", stkLogID) :
                new ObjectParameter("stkLogID", typeof(int));

            var stnACTlogIDParameter = stnACTlogID.HasValue ?
                new ObjectParameter("stnACTlogID", stnACTlogID) :
                new ObjectParameter("stnACTlogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("DeauthUser", uIDParameter, stkLogIDParameter, stnACTlogIDParameter, logoutOK);
        }
    
        /// <summary>
        /// Sends stkLogID and a module code, and the caller reads stmodLogID back from its
        /// ObjectParameter. logApModID is a short, so a TIPOVIMODULA value casts directly; for
        /// example, (short)TIPOVIMODULA.Prijem gives 1.
        /// </summary>
        public virtual int AuthModul(Nullable<int> stkLogID, Nullable<short> logApModID, ObjectParameter stmodLogID)
        {
            var stkLogIDParameter = stkLogID.HasValue ?
                new ObjectParameter("stkLogID", stkLogID) :
                new ObjectParameter("stkLogID", typeof(int));

            var logApModIDParameter = logApModID.HasValue ?
                new ObjectParameter("logApModID", logApModID) :
                new ObjectParameter("logApModID", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("AuthModul", stkLogIDParameter, logApModIDParameter, stmodLogID);
        }
    
        /// <summary>
        /// Takes stmodLogID, the name that AuthModul fills as output, together with stkLogID and
        /// the module code. It passes all three as given and checks none of them against another.
        /// </summary>
        public virtual int DeauthModul(Nullable<int> stmodLogID, Nullable<int> stkLogID, Nullable<short> logApModID, ObjectParameter logoutOK)
        {
            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            var stkLogIDParameter = stkLogID.HasValue ?
                new ObjectParameter("stkLogID", stkLogID) :
                new ObjectParameter("stkLogID", typeof(int));

            var logApModIDParameter = logApModID.HasValue ?
                new ObjectParameter("logApModID", logApModID) :
                new ObjectParameter("logApModID", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("DeauthModul", stmodLogIDParameter, stkLogIDParameter, logApModIDParameter, logoutOK);
        }
    
        /// <summary>
        /// Sends a single popID and has no output parameter, so the caller learns only the
        /// rows-affected count.
        /// </summary>
        public virtual int MSW_P_S_ZakljuciPopis_NAV(Nullable<int> popID)
        {
            var popIDParameter = popID.HasValue ?
                new ObjectParameter("popID", popID) :
                new ObjectParameter("popID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("MSW_P_S_ZakljuciPopis_NAV", popIDParameter);
        }
    
        /// <summary>
        /// Sends eight inputs and fills the caller's redmodLogID ObjectParameter. tipAktivnosti and
        /// tipGreske are shorts, so the activity and error enums cast directly:
        /// (short)TIPAKTIVNOSTI.Azuriranje_kolicine_artikla is 3 and (short)TIPGRESKE.PREKORACENJE
        /// is 1. vrednost and deltavrednost are sent as given, and neither is derived from the
        /// other here.
        /// </summary>
        public virtual int MSW_P_ZavediPromenuVrednostiLinije(Nullable<int> dokLogID, Nullable<short> tipAktivnosti, Nullable<int> praID, Nullable<decimal> vrednost, Nullable<decimal> deltavrednost, Nullable<int> plID, string napomena, Nullable<short> tipGreske, ObjectParameter redmodLogID)
        {
            var dokLogIDParameter = dokLogID.HasValue ?
                new ObjectParameter("dokLogID", dokLogID) :
                new ObjectParameter("dokLogID", typeof(int));

            var tipAktivnostiParameter = tipAktivnosti.HasValue ?
                new ObjectParameter("tipAktivnosti", tipAktivnosti) :
                new ObjectParameter("tipAktivnosti", typeof(short));

            var praIDParameter = praID.HasValue ?
                new ObjectParameter("praID", praID) :
                new ObjectParameter("praID", typeof(int));

            var vrednostParameter = vrednost.HasValue ?
                new ObjectParameter("vrednost", vrednost) :
                new ObjectParameter("vrednost", typeof(decimal));

            var deltavrednostParameter = deltavrednost.HasValue ?
                new ObjectParameter("deltavrednost", deltavrednost) :
                new ObjectParameter("deltavrednost", typeof(decimal));

            var plIDParameter = plID.HasValue ?
                new ObjectParameter("plID", plID) :
                new ObjectParameter("plID", typeof(int));

            var napomenaParameter = napomena != null ?
                new ObjectParameter("napomena", napomena) :
                new ObjectParameter("napomena", typeof(string));

            var tipGreskeParameter = tipGreske.HasValue ?
                new ObjectParameter("tipGreske", tipGreske) :
                new ObjectParameter("tipGreske", typeof(short));

            // napomena is the only string input, so a null note is sent as NULL and an empty note
            // as an empty value.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("MSW_P_ZavediPromenuVrednostiLinije", dokLogIDParameter, tipAktivnostiParameter, praIDParameter, vrednostParameter, deltavrednostParameter, plIDParameter, napomenaParameter, tipGreskeParameter, redmodLogID);
        }
    
        /// <summary>
        /// Takes only dokLogID as input and passes logoutOK and dokID as the caller's
        /// ObjectParameters, so the document ID comes back out instead of going in.
        /// </summary>
        public virtual int MSW_P_ZavediPristupDokumentuPotvrdu(Nullable<int> dokLogID, ObjectParameter logoutOK, ObjectParameter dokID)
        {
            var dokLogIDParameter = dokLogID.HasValue ?
                new ObjectParameter("dokLogID", dokLogID) :
                new ObjectParameter("dokLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("MSW_P_ZavediPristupDokumentuPotvrdu", dokLogIDParameter, logoutOK, dokID);
        }
    
        /// <summary>
        /// Has the opposite shape from the confirm and suspend calls. Here dokID is an input
        /// alongside stmodLogID, and dokLogID is the caller's ObjectParameter, which is the same
        /// name those two calls take as input.
        /// </summary>
        public virtual int MSW_P_ZavediPristupDokumentuAktivaciju(Nullable<int> stmodLogID, Nullable<int> dokID, ObjectParameter dokLogID)
        {
            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            var dokIDParameter = dokID.HasValue ?
                new ObjectParameter("dokID", dokID) :
                new ObjectParameter("dokID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("MSW_P_ZavediPristupDokumentuAktivaciju", stmodLogIDParameter, dokIDParameter, dokLogID);
        }
    
        /// <summary>
        /// Has the same parameters, in the same order, as MSW_P_ZavediPristupDokumentuPotvrdu, and
        /// differs only in the procedure name. Swapping the two would run the other procedure with
        /// no type error.
        /// </summary>
        public virtual int MSW_P_ZavediPristupDokumentuSuspenziju(Nullable<int> dokLogID, ObjectParameter logoutOK, ObjectParameter dokID)
        {
            var dokLogIDParameter = dokLogID.HasValue ?
                new ObjectParameter("dokLogID", dokLogID) :
                new ObjectParameter("dokLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("MSW_P_ZavediPristupDokumentuSuspenziju", dokLogIDParameter, logoutOK, dokID);
        }
    
        /// <summary>
        /// Unlike the calls above, this returns the procedure's rows as an ObjectResult. The
        /// procedure has already run when it returns, and the result can be enumerated only once,
        /// so a caller that needs the rows twice copies them first, for example with ToList. sttpID
        /// is a short here, not the byte that AuthStanicu takes.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_StaniceStanjeSummary_Result> MSW_REP_StaniceStanjeSummary(Nullable<short> sttpID, Nullable<short> privID)
        {
            var sttpIDParameter = sttpID.HasValue ?
                new ObjectParameter("sttpID", sttpID) :
                new ObjectParameter("sttpID", typeof(short));

            var privIDParameter = privID.HasValue ?
                new ObjectParameter("privID", privID) :
                new ObjectParameter("privID", typeof(short));

            // The generic ExecuteFunction builds each row into the result type through the
            // function import's result mapping.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_StaniceStanjeSummary_Result>("MSW_REP_StaniceStanjeSummary", sttpIDParameter, privIDParameter);
        }
    
        /// <summary>
        /// Takes no parameters at all, and the ObjectResult it returns follows the same one-pass
        /// rule as the other report calls.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_PromeneListeStanica_Result> MSW_REP_PromeneListeStanica()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_PromeneListeStanica_Result>("MSW_REP_PromeneListeStanica");
        }
    
        /// <summary>
        /// Each row of the result is a single byte array column, handed back as it comes. A
        /// procedure that returns no rows yields an empty enumeration.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<byte[]> MSW_REP_DPD_version_by_stmodlogID(Nullable<int> stmodLogID)
        {
            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<byte[]>("MSW_REP_DPD_version_by_stmodlogID", stmodLogIDParameter);
        }
    
        /// <summary>
        /// Takes maxStID as a short and stmodLogID as an int. The four DPD summary calls that
        /// follow share this exact signature and differ only in procedure name and row type.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DPD_Pikeri_SUM_Odvajanje_Result> MSW_REP_DPD_Pikeri_SUM_Odvajanje(Nullable<short> maxStID, Nullable<int> stmodLogID)
        {
            var maxStIDParameter = maxStID.HasValue ?
                new ObjectParameter("maxStID", maxStID) :
                new ObjectParameter("maxStID", typeof(short));

            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DPD_Pikeri_SUM_Odvajanje_Result>("MSW_REP_DPD_Pikeri_SUM_Odvajanje", maxStIDParameter, stmodLogIDParameter);
        }
    
        /// <summary>
        /// Takes the same inputs as the Odvajanje summary above, with a different procedure and row
        /// type.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DPD_Pikeri_SUM_Ulaganje_Result> MSW_REP_DPD_Pikeri_SUM_Ulaganje(Nullable<short> maxStID, Nullable<int> stmodLogID)
        {
            var maxStIDParameter = maxStID.HasValue ?
                new ObjectParameter("maxStID", maxStID) :
                new ObjectParameter("maxStID", typeof(short));

            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DPD_Pikeri_SUM_Ulaganje_Result>("MSW_REP_DPD_Pikeri_SUM_Ulaganje", maxStIDParameter, stmodLogIDParameter);
        }
    
        /// <summary>
        /// A null maxStID or stmodLogID is sent as NULL, as everywhere in this class.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DPD_Pikeri_SUM_Popis_Result> MSW_REP_DPD_Pikeri_SUM_Popis(Nullable<short> maxStID, Nullable<int> stmodLogID)
        {
            var maxStIDParameter = maxStID.HasValue ?
                new ObjectParameter("maxStID", maxStID) :
                new ObjectParameter("maxStID", typeof(short));

            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DPD_Pikeri_SUM_Popis_Result>("MSW_REP_DPD_Pikeri_SUM_Popis", maxStIDParameter, stmodLogIDParameter);
        }
    
        /// <summary>
        /// Takes the same two inputs as the other DPD summaries, here returning the Izdavanje row
        /// type.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DPD_Cekeri_SUM_Izdavanje_Result> MSW_REP_DPD_Cekeri_SUM_Izdavanje(Nullable<short> maxStID, Nullable<int> stmodLogID)
        {
            var maxStIDParameter = maxStID.HasValue ?
                new ObjectParameter("maxStID", maxStID) :
                new ObjectParameter("maxStID", typeof(short));

            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DPD_Cekeri_SUM_Izdavanje_Result>("MSW_REP_DPD_Cekeri_SUM_Izdavanje", maxStIDParameter, stmodLogIDParameter);
        }
    
        /// <summary>
        /// This is the last of the five DPD summaries, with the same inputs and the Prijem row
        /// type.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DPD_Cekeri_SUM_Prijem_Result> MSW_REP_DPD_Cekeri_SUM_Prijem(Nullable<short> maxStID, Nullable<int> stmodLogID)
        {
            var maxStIDParameter = maxStID.HasValue ?
                new ObjectParameter("maxStID", maxStID) :
                new ObjectParameter("maxStID", typeof(short));

            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DPD_Cekeri_SUM_Prijem_Result>("MSW_REP_DPD_Cekeri_SUM_Prijem", maxStIDParameter, stmodLogIDParameter);
        }
    
        /// <summary>
        /// dokLogIDs is one string passed untouched. This method does no splitting or formatting of
        /// it, so its layout is entirely the caller's to produce. Each row comes back as one byte
        /// array, as in the version call.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<byte[]> MSW_REP_DML_MAXv(string dokLogIDs)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<byte[]>("MSW_REP_DML_MAXv", dokLogIDsParameter);
        }
    
        /// <summary>
        /// Takes only the dokLogIDs string. The Pikeri Ulaganje SUM, Pikeri Popis SUM and Cekeri
        /// Prijem SUM calls also take a short stnID.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Pikeri_SUM_Odvajanje_Result> MSW_REP_DML_Pikeri_SUM_Odvajanje(string dokLogIDs)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Pikeri_SUM_Odvajanje_Result>("MSW_REP_DML_Pikeri_SUM_Odvajanje", dokLogIDsParameter);
        }
    
        /// <summary>
        /// Adds stnID as a short; a null stnID sends NULL instead of leaving the station out of the
        /// call.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Pikeri_SUM_Ulaganje_Result> MSW_REP_DML_Pikeri_SUM_Ulaganje(string dokLogIDs, Nullable<short> stnID)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            var stnIDParameter = stnID.HasValue ?
                new ObjectParameter("stnID", stnID) :
                new ObjectParameter("stnID", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Pikeri_SUM_Ulaganje_Result>("MSW_REP_DML_Pikeri_SUM_Ulaganje", dokLogIDsParameter, stnIDParameter);
        }
    
        /// <summary>
        /// Takes the dokLogIDs string only, with no station filter.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Pikeri_TOTAL_Prijem_Result> MSW_REP_DML_Pikeri_TOTAL_Prijem(string dokLogIDs)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Pikeri_TOTAL_Prijem_Result>("MSW_REP_DML_Pikeri_TOTAL_Prijem", dokLogIDsParameter);
        }
    
        /// <summary>
        /// Takes the same dokLogIDs and stnID pair as the Ulaganje SUM call.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Pikeri_SUM_Popis_Result> MSW_REP_DML_Pikeri_SUM_Popis(string dokLogIDs, Nullable<short> stnID)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            var stnIDParameter = stnID.HasValue ?
                new ObjectParameter("stnID", stnID) :
                new ObjectParameter("stnID", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Pikeri_SUM_Popis_Result>("MSW_REP_DML_Pikeri_SUM_Popis", dokLogIDsParameter, stnIDParameter);
        }
    
        /// <summary>
        /// Takes the dokLogIDs string only, like the other TOTAL calls.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Pikeri_TOTAL_Popis_Result> MSW_REP_DML_Pikeri_TOTAL_Popis(string dokLogIDs)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Pikeri_TOTAL_Popis_Result>("MSW_REP_DML_Pikeri_TOTAL_Popis", dokLogIDsParameter);
        }
    
        /// <summary>
        /// Takes the dokLogIDs string only, with no station filter.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Cekeri_SUM_Izdavanje_Result> MSW_REP_DML_Cekeri_SUM_Izdavanje(string dokLogIDs)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Cekeri_SUM_Izdavanje_Result>("MSW_REP_DML_Cekeri_SUM_Izdavanje", dokLogIDsParameter);
        }
    
        /// <summary>
        /// Takes dokLogIDs and a short stnID, like the Pikeri SUM calls that also take a station.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Cekeri_SUM_Prijem_Result> MSW_REP_DML_Cekeri_SUM_Prijem(string dokLogIDs, Nullable<short> stnID)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            var stnIDParameter = stnID.HasValue ?
                new ObjectParameter("stnID", stnID) :
                new ObjectParameter("stnID", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Cekeri_SUM_Prijem_Result>("MSW_REP_DML_Cekeri_SUM_Prijem", dokLogIDsParameter, stnIDParameter);
        }
    
        /// <summary>
        /// Takes the dokLogIDs string only, and is the last of the DML report calls.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<MSW_REP_DML_Cekeri_TOTAL_Prijem_Result> MSW_REP_DML_Cekeri_TOTAL_Prijem(string dokLogIDs)
        {
            var dokLogIDsParameter = dokLogIDs != null ?
                new ObjectParameter("dokLogIDs", dokLogIDs) :
                new ObjectParameter("dokLogIDs", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MSW_REP_DML_Cekeri_TOTAL_Prijem_Result>("MSW_REP_DML_Cekeri_TOTAL_Prijem", dokLogIDsParameter);
        }
    
        /// <summary>
        /// Takes a user ID, a date range and a module code, each nullable and each sent as NULL
        /// when missing. The dates go out as given, with no trimming of the time of day and no
        /// swapping of a reversed range in this method.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<SELVARO_REP_SUM_Cekeri_Result> SELVARO_REP_SUM_Cekeri(Nullable<short> uID, Nullable<System.DateTime> startDate, Nullable<System.DateTime> endDate, Nullable<short> logApModID)
        {
            var uIDParameter = uID.HasValue ?
                new ObjectParameter("uID", uID) :
                new ObjectParameter("uID", typeof(short));

            var startDateParameter = startDate.HasValue ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(System.DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(System.DateTime));

            var logApModIDParameter = logApModID.HasValue ?
                new ObjectParameter("logApModID", logApModID) :
                new ObjectParameter("logApModID", typeof(short));

            // A module filter of (short)TIPOVIMODULA.SVI sends 255, and (short)TIPOVIMODULA.Popis
            // sends 5.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SELVARO_REP_SUM_Cekeri_Result>("SELVARO_REP_SUM_Cekeri", uIDParameter, startDateParameter, endDateParameter, logApModIDParameter);
        }
    
        /// <summary>
        /// Takes the same four inputs, in the same order, as the Cekeri summary above; only the
        /// procedure and row type differ.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<SELVARO_REP_SUM_Pikeri_Result> SELVARO_REP_SUM_Pikeri(Nullable<short> uID, Nullable<System.DateTime> startDate, Nullable<System.DateTime> endDate, Nullable<short> logApModID)
        {
            var uIDParameter = uID.HasValue ?
                new ObjectParameter("uID", uID) :
                new ObjectParameter("uID", typeof(short));

            var startDateParameter = startDate.HasValue ?
                new ObjectParameter("startDate", startDate) :
                new ObjectParameter("startDate", typeof(System.DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("endDate", endDate) :
                new ObjectParameter("endDate", typeof(System.DateTime));

            var logApModIDParameter = logApModID.HasValue ?
                new ObjectParameter("logApModID", logApModID) :
                new ObjectParameter("logApModID", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SELVARO_REP_SUM_Pikeri_Result>("SELVARO_REP_SUM_Pikeri", uIDParameter, startDateParameter, endDateParameter, logApModIDParameter);
        }
    
        /// <summary>
        /// Sends an article ID and a short kodJID and returns the rows as an ObjectResult. With no
        /// output parameters, the rows are the whole answer.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<SELVARO_P_GetDeklaracijaByArtID_Result> SELVARO_P_GetDeklaracijaByArtID(Nullable<int> artID, Nullable<short> kodJID)
        {
            var artIDParameter = artID.HasValue ?
                new ObjectParameter("artID", artID) :
                new ObjectParameter("artID", typeof(int));

            var kodJIDParameter = kodJID.HasValue ?
                new ObjectParameter("kodJID", kodJID) :
                new ObjectParameter("kodJID", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SELVARO_P_GetDeklaracijaByArtID_Result>("SELVARO_P_GetDeklaracijaByArtID", artIDParameter, kodJIDParameter);
        }
    
        /// <summary>
        /// Uses the same parameter order as MSW_P_ZavediPromenuVrednostiLinije, but the line is
        /// named paID instead of praID, and the sixth argument is a short korpaID instead of an int
        /// plID. It fills redmodLogID the same way.
        /// </summary>
        public virtual int SELVARO_P_ZavediPromenuVrednostiLinije(Nullable<int> dokLogID, Nullable<short> tipAktivnosti, Nullable<int> paID, Nullable<decimal> vrednost, Nullable<decimal> deltavrednost, Nullable<short> korpaID, string napomena, Nullable<short> tipGreske, ObjectParameter redmodLogID)
        {
            var dokLogIDParameter = dokLogID.HasValue ?
                new ObjectParameter("dokLogID", dokLogID) :
                new ObjectParameter("dokLogID", typeof(int));

            var tipAktivnostiParameter = tipAktivnosti.HasValue ?
                new ObjectParameter("tipAktivnosti", tipAktivnosti) :
                new ObjectParameter("tipAktivnosti", typeof(short));

            var paIDParameter = paID.HasValue ?
                new ObjectParameter("paID", paID) :
                new ObjectParameter("paID", typeof(int));

            var vrednostParameter = vrednost.HasValue ?
                new ObjectParameter("vrednost", vrednost) :
                new ObjectParameter("vrednost", typeof(decimal));

            var deltavrednostParameter = deltavrednost.HasValue ?
                new ObjectParameter("deltavrednost", deltavrednost) :
                new ObjectParameter("deltavrednost", typeof(decimal));

            var korpaIDParameter = korpaID.HasValue ?
                new ObjectParameter("korpaID", korpaID) :
                new ObjectParameter("korpaID", typeof(short));

            var napomenaParameter = napomena != null ?
                new ObjectParameter("napomena", napomena) :
                new ObjectParameter("napomena", typeof(string));

            var tipGreskeParameter = tipGreske.HasValue ?
                new ObjectParameter("tipGreske", tipGreske) :
                new ObjectParameter("tipGreske", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SELVARO_P_ZavediPromenuVrednostiLinije", dokLogIDParameter, tipAktivnostiParameter, paIDParameter, vrednostParameter, deltavrednostParameter, korpaIDParameter, napomenaParameter, tipGreskeParameter, redmodLogID);
        }
    
        /// <summary>
        /// Takes redmodLogID as an input, the name the line-change call above fills as output, and
        /// fills korpaLogID in the caller's ObjectParameter. Its order differs from the line-change
        /// calls: tipAktivnosti and tipGreske come before vrednost and deltavrednost. Positional
        /// arguments copied from those calls would therefore land in the wrong places, and since
        /// both codes are shorts, the compiler would not catch a swap between them.
        /// </summary>
        public virtual int SELVARO_P_ZavediPromenuKorpeKolicine(Nullable<int> redmodLogID, Nullable<int> paID, Nullable<short> korpaID, Nullable<short> tipAktivnosti, Nullable<short> tipGreske, Nullable<decimal> vrednost, Nullable<decimal> deltavrednost, ObjectParameter korpaLogID)
        {
            var redmodLogIDParameter = redmodLogID.HasValue ?
                new ObjectParameter("redmodLogID", redmodLogID) :
                new ObjectParameter("redmodLogID", typeof(int));

            var paIDParameter = paID.HasValue ?
                new ObjectParameter("paID", paID) :
                new ObjectParameter("paID", typeof(int));

            var korpaIDParameter = korpaID.HasValue ?
                new ObjectParameter("korpaID", korpaID) :
                new ObjectParameter("korpaID", typeof(short));

            var tipAktivnostiParameter = tipAktivnosti.HasValue ?
                new ObjectParameter("tipAktivnosti", tipAktivnosti) :
                new ObjectParameter("tipAktivnosti", typeof(short));

            var tipGreskeParameter = tipGreske.HasValue ?
                new ObjectParameter("tipGreske", tipGreske) :
                new ObjectParameter("tipGreske", typeof(short));

            var vrednostParameter = vrednost.HasValue ?
                new ObjectParameter("vrednost", vrednost) :
                new ObjectParameter("vrednost", typeof(decimal));

            var deltavrednostParameter = deltavrednost.HasValue ?
                new ObjectParameter("deltavrednost", deltavrednost) :
                new ObjectParameter("deltavrednost", typeof(decimal));

            // All seven inputs go out typed even when null, and korpaLogID comes last as the
            // caller's own parameter.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SELVARO_P_ZavediPromenuKorpeKolicine", redmodLogIDParameter, paIDParameter, korpaIDParameter, tipAktivnostiParameter, tipGreskeParameter, vrednostParameter, deltavrednostParameter, korpaLogID);
        }
    
        /// <summary>
        /// Has the same shape as the MSW confirm call: dokLogID goes in, and logoutOK and dokID are
        /// read back from the caller's ObjectParameters.
        /// </summary>
        public virtual int SELVARO_P_ZavediPristupDokumentuPotvrdu(Nullable<int> dokLogID, ObjectParameter logoutOK, ObjectParameter dokID)
        {
            var dokLogIDParameter = dokLogID.HasValue ?
                new ObjectParameter("dokLogID", dokLogID) :
                new ObjectParameter("dokLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SELVARO_P_ZavediPristupDokumentuPotvrdu", dokLogIDParameter, logoutOK, dokID);
        }
    
        /// <summary>
        /// Has a signature identical to the SELVARO confirm call above; only the procedure name
        /// tells them apart.
        /// </summary>
        public virtual int SELVARO_P_ZavediPristupDokumentuSuspenziju(Nullable<int> dokLogID, ObjectParameter logoutOK, ObjectParameter dokID)
        {
            var dokLogIDParameter = dokLogID.HasValue ?
                new ObjectParameter("dokLogID", dokLogID) :
                new ObjectParameter("dokLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SELVARO_P_ZavediPristupDokumentuSuspenziju", dokLogIDParameter, logoutOK, dokID);
        }
    
        /// <summary>
        /// Sends a pID and a stmodLogID and has no output parameter, so the rows-affected count is
        /// all the caller gets back.
        /// </summary>
        public virtual int SELVARO_P_RazveziKorpeBypID(Nullable<int> pID, Nullable<int> stmodLogID)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            var stmodLogIDParameter = stmodLogID.HasValue ?
                new ObjectParameter("stmodLogID", stmodLogID) :
                new ObjectParameter("stmodLogID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SELVARO_P_RazveziKorpeBypID", pIDParameter, stmodLogIDParameter);
        }
    }
}

/*
 * Drives the station and user session lifecycle through stored-procedure calls on the entity
 * model, opening a short-lived context for each call. A station is registered first, which creates
 * and saves a GUID if none exists, and is then authorized, which fills the static station fields
 * in AppCredentials. User login passes the station's activity log ID, stores the returned session
 * log ID statically and keeps the user in the static credentials field. Module authorization and
 * deauthorization build on that login, and logout and station deauthorization clear the matching
 * static fields. Because all state is static, every caller shares one process-wide session.
 */
using SolviTec.DataFactories;
using System;
using System.Data.Entity.Core.Objects;

namespace SolviTec.AAA
{
    public class Authorization
    {
        /// <summary>
        /// The logged-in user, or null when nobody is logged in. TryLogin sets it, a successful
        /// TryLogout clears it, and the module methods update its module fields.
        /// </summary>
        public static AppCredentials credentials;

        /// <summary>
        /// Returns false without calling the database when no station GUID is stored. Otherwise the
        /// GUID and station type go to AuthStanicu. The static station fields are filled only when
        /// all four output parameters are non-DBNull.
        /// </summary>
        public static bool TryAuthorizeStation(Byte sttpID)
        {
            bool autStanicu = false;

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                if (Preferences.stationGUID != null)
                {
                    ObjectParameter stanicaID = new ObjectParameter("stnID", typeof(Int16));
                    ObjectParameter computerName = new ObjectParameter("computerName", typeof(String));
                    ObjectParameter nazivStanice = new ObjectParameter("nazivStanice", typeof(String));
                    ObjectParameter stnactlogID = new ObjectParameter("stnACTlogID", typeof(Int32));

                    // new Guid throws FormatException if the stored string is not a valid GUID.
                    Guid GUIDstnice = new Guid(Preferences.stationGUID);

                    db.AuthStanicu(GUIDstnice, sttpID,
                        stanicaID, computerName, nazivStanice, stnactlogID);

                    if (stanicaID.Value != System.DBNull.Value && stnactlogID.Value != System.DBNull.Value &&
                        nazivStanice.Value != System.DBNull.Value && computerName.Value != System.DBNull.Value)
                    {
                        autStanicu = true;

                        AppCredentials.stationID = (Int16)stanicaID.Value;

                        AppCredentials.stationName = (string)nazivStanice.Value;

                        AppCredentials.stationCompName = (string)computerName.Value;

                        AppCredentials.stnACTlogID = (Int32)stnactlogID.Value;

                        // The station is found by its GUID, so the computer name stored on the
                        // server can differ from this machine's name. When it does, the server
                        // record is updated to the current name. stationCompName keeps the value
                        // the server returned.
                        if (AppCredentials.stationCompName != Environment.MachineName)
                        {
                            db.StationNameChange(AppCredentials.stationID, Environment.MachineName, AppCredentials.stationName);
                        }
                    }
                }
            }

            return autStanicu;
        }

        /// <summary>
        /// Throws unless stationID and stnACTlogID are both set by an earlier authorization. The
        /// two fields are cleared only when the server reports logoutOK true. A false or DBNull
        /// result leaves them set, and the method returns false.
        /// </summary>
        public static bool TryDeauthorizeStation()
        {
            bool odavnijAutStanicu = false;

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                ObjectParameter logoutOK = new ObjectParameter("logoutOK", typeof(bool));

                if (AppCredentials.stationID != null && AppCredentials.stnACTlogID != null)
                {
                    db.DeauthStanicu(AppCredentials.stationID.Value,
                        AppCredentials.stnACTlogID.Value, logoutOK);

                    if (logoutOK.Value != DBNull.Value)
                    {
                        odavnijAutStanicu = (bool)logoutOK.Value;
                        if (odavnijAutStanicu)
                        {
                            AppCredentials.stnACTlogID = null;
                            AppCredentials.stationID = null;
                        }
                    }
                }
                else
                    throw new Exception("Stanica nije odjavljena sa sistema zbog toga što podaci o sesiji nisu ispravni ili ne postoje.");
            }
            return odavnijAutStanicu;
        }

        /// <summary>
        /// Generates and saves a GUID first if none exists, and throws if one is still missing
        /// afterwards. Success is judged only by the server returning a station ID. That ID is not
        /// stored, so TryAuthorizeStation must still run to fill the station fields.
        /// </summary>
        public static bool TryRegisterStation(String stationName, Byte sttpID)
        {
            bool regOK = false;

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                if (Preferences.stationGUID == null)
                {
                    Preferences.generateAndSaveNewGUID();
                }

                if (Preferences.stationGUID != null)
                {
                    Guid GUIDstnice = new Guid(Preferences.stationGUID);
                    ObjectParameter stnID = new ObjectParameter("stnID", typeof(Int16));

                    db.ZavediNovuStanicu(GUIDstnice, Environment.MachineName, stationName,
                        sttpID, stnID);

                    if (stnID != null && stnID.Value != DBNull.Value)
                    {
                        regOK = true;
                    }
                }
                else
                    throw new Exception("Pojavio se problem prilkom");
            }

            return regOK;
        }

        /// <summary>
        /// Re-checks a user without changing any state. It makes the same AuthUser call as
        /// TryLogin, but succeeds when a user ID comes back and the server returns either no
        /// session log ID or one equal to the stored stkLogId. Example: with stored 42, a returned
        /// 42 gives true and a returned 43 gives false.
        /// </summary>
        public static bool CheckCredentials(string User, string Pass, byte privID)
        {
            bool loginOK = false;

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                    var logId = AppCredentials.stnACTlogID;
                    ObjectParameter uID = new ObjectParameter("uID", typeof(short));
                    ObjectParameter ime = new ObjectParameter("ime", typeof(string));
                    ObjectParameter stkLogID = new ObjectParameter("stkLogID", typeof(Int32));

                    AppCredentials cr = new AppCredentials(User, Pass, privID);

                    db.AuthUser(cr.login, cr.phash, privID, logId, uID, ime, stkLogID);

                    // The int is compared with the nullable stkLogId through the lifted operator,
                    // so a null stkLogId never equals a returned value.
                    loginOK = uID.Value != DBNull.Value && (stkLogID.Value == DBNull.Value || (int)stkLogID.Value == AppCredentials.stkLogId);
                }

            return loginOK;
        }

        /// <summary>
        /// The AppCredentials constructor hashes the password, and AuthUser returns the user ID,
        /// display name and a new session log ID for it. The station's activity log ID is passed
        /// and may be null. Credentials and stkLogId are stored only when all three outputs are
        /// present; otherwise nothing changes and false is returned.
        /// </summary>
        public static bool TryLogin(string User, string Pass, byte privID)
        {
            bool loginOK = false;
            AppCredentials cr;

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                var logId = AppCredentials.stnACTlogID;
                ObjectParameter uID = new ObjectParameter("uID", typeof(short));
                ObjectParameter ime = new ObjectParameter("ime", typeof(string));
                ObjectParameter stkLogID = new ObjectParameter("stkLogID", typeof(Int32));

                cr = new AppCredentials(User, Pass, privID);

                db.AuthUser(cr.login, cr.phash, privID, logId, uID, ime, stkLogID);

                if (uID.Value != null && uID.Value != DBNull.Value &&
                    stkLogID.Value != null && stkLogID.Value != DBNull.Value &&
                    ime.Value != null && ime.Value != DBNull.Value &&
                    stkLogID.Value != null && stkLogID.Value != DBNull.Value)
                {
                    cr.uID = (short)uID.Value;
                    cr.username = (string)ime.Value;
                    cr.privID = privID;
                    AppCredentials.stkLogId = (int)stkLogID.Value;
					credentials = cr;
                    loginOK = true;
                }
                db.Dispose();
            }

            return loginOK;
        }

        /// <summary>
        /// Returns false at once when nobody is logged in, and throws when a user exists but the
        /// station log ID or session log ID is missing. Only a true logoutOK from DeauthUser clears
        /// stkLogId and credentials. The station fields are left intact, so another user can log in
        /// on the same station.
        /// </summary>
        public static bool TryLogout()
        {
            bool outOK = false;

            if (credentials != null)
            {
                AppCredentials cr;

                if (AppCredentials.stnACTlogID != null && AppCredentials.stkLogId != null)
                {
                    using (MSWEntities db = ModelFactory.getMSWModel())
                    {
                        var stnlogactID = AppCredentials.stnACTlogID;
                        ObjectParameter logoutOK = new ObjectParameter("logoutOK", typeof(bool));

                        cr = credentials;
                        db.DeauthUser(cr.uID, AppCredentials.stkLogId.Value, AppCredentials.stnACTlogID.Value, logoutOK);

                        if (logoutOK.Value != DBNull.Value)
                        {
                            outOK = (bool)logoutOK.Value;
                            if (outOK)
                            {
                                AppCredentials.stkLogId = null;
                                credentials = null;
                            }
                        }
                        db.Dispose();
                    }
                }
                else
                    throw new Exception("Odjava korisnika sa sistema nije uspela zbog toga što su podaci o sesiji neispravni ili ne postoje.");
            }
            else outOK = false;

            return outOK;
        }

        /// <summary>
        /// Opens a module session under the current session log ID and stores the returned module
        /// log ID and module type on the credentials, where TryDeAuthModule reads them. Throws when
        /// nobody is logged in. A server error or a missing output is rethrown as
        /// InvalidOperationException with the inner message appended, so the method either returns
        /// true or throws.
        /// </summary>
        public static bool TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA tipModula)
        {
            bool autOK = false;
            AppCredentials aCr = credentials;

            if (credentials != null)
            {
                using (MSWEntities db = ModelFactory.getMSWModel())
                {
                    ObjectParameter logModID = new ObjectParameter("stmodLogID", typeof(Int32));
                    // Casting the nullable throws InvalidOperationException if stkLogId is null.
                    // This happens before the try block, so that exception is not rewrapped.
                    int logId = (int)AppCredentials.stkLogId;
                    // The enum's numeric value is the module type ID that is sent to the server
                    // and kept in logApModID.
                    short apTip = (short)tipModula;

                    try
                    {
                        db.AuthModul(logId, apTip, logModID);

                        if (logModID.Value != null && logModID.Value != DBNull.Value)
                        {
                            credentials.stmodLogID = (int)logModID.Value;
                            credentials.logApModID = apTip;
                            autOK = true;
                        }
                        else throw new InvalidOperationException("Autorizacija modula nije uspela zato što nisu dostavljeni ispravni podaci.");
                    }
                    catch (Exception err)
                    {
                        throw new InvalidOperationException("Autorizacija modula nije uspela na serveru. \n\r" + err.Message);
                    }
                    db.Dispose();
                }
            }
            else throw new Exception("Autorizacija modula nije uspela zbog toga što su podaci o sesiji neispravni ili ne postoje.");

            return autOK;
        }

        /// <summary>
        /// Throws when nobody is logged in, and returns true without a server call when no module
        /// is open (stmodLogID is null). Otherwise it closes the module with the stored module log
        /// ID, module type and session log ID. Only a true logoutOK clears both module fields; any
        /// other result or error is thrown as InvalidOperationException.
        /// </summary>
        public static bool TryDeAuthModule()
        {
            bool outOK = false;
            AppCredentials aCr = credentials;

            if (credentials != null)
            {
                if (credentials.stmodLogID == null)
                    outOK = true;
                else
                {
                    int? stmodLogId = credentials.stmodLogID;
                    short? apTip = credentials.logApModID;
                    int? logId = AppCredentials.stkLogId;

                    using (MSWEntities db = ModelFactory.getMSWModel())
                    {
                        ObjectParameter logoutOK = new ObjectParameter("logoutOK", typeof(bool));

                        try
                        {
                            db.DeauthModul(stmodLogId, logId, apTip, logoutOK);

                            if (logoutOK.Value != null && logoutOK.Value != DBNull.Value && ((bool)logoutOK.Value) == true)
                            {
                                credentials.stmodLogID = null;
                                credentials.logApModID = null;
                                outOK = true;
                            }
                            else
                                throw new InvalidOperationException("DeAutorizacija modula nije uspela zato što nisu dostavljeni ispravni podaci.");
                        }
                        catch (Exception err)
                        {
                            throw new InvalidOperationException("DeAutorizacija modula nije uspela na serveru. \n\r" + err.Message);
                        }
                        db.Dispose();
                    }
                }
            }
            else throw new Exception("DeAutorizacija modula nije uspela zbog toga što su podaci o sesiji neispravni ili ne postoje.");

            return outOK;
        }
 
    }
}

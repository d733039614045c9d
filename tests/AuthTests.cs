/*
 * Runs the station and worker sign-in flow against the database. A station is registered under a
 * freshly generated GUID and authorized for a station type; workers then log in, open and close a
 * module and log out. The tests read the log tables with raw SQL: each sign-in should open a row
 * whose vremeOdjave is null, and each sign-out should fill it. Registration comes before
 * authorization, and a worker login needs an authorized station, which RegisterAndAuthorize sets
 * up.
 */
using System;
using SolviTec;
using SolviTec.AAA;
using Xunit;

namespace MSW.Tests
{
    public class AuthTests
    {
        public AuthTests() { TestDb.UsePreferences(); }

        /// <summary>
        /// Gives each caller a new GUID, registers a station of type 1 under it and signs it in.
        /// Returns the station id that AppCredentials then holds.
        /// </summary>
        static short RegisterAndAuthorize()
        {
            Preferences.generateAndSaveNewGUID();
            // The preferences are applied again after the new GUID is saved and before anything is
            // registered under it.
            TestDb.UsePreferences();
            Assert.True(Authorization.TryRegisterStation(TestDb.Unique("Stanica "), 1));
            Assert.True(Authorization.TryAuthorizeStation(1));
            return AppCredentials.stationID.Value;
        }

        [Fact]
        public void StationIsRegisteredAuthorizedAndSignedOut()
        {
            Preferences.generateAndSaveNewGUID();
            Assert.NotNull(Preferences.stationGUID);
            // A new ID replaces the one in use at once.
            string guid = Preferences.generateAndSaveNewGUID();
            // The value returned is the one stationGUID reads afterwards.
            Assert.Equal(guid, Preferences.stationGUID);
            TestDb.UsePreferences();
            string naziv = TestDb.Unique("Stanica ");
            Assert.True(Authorization.TryRegisterStation(naziv, 1));
            // Registering leaves the GUID as it was.
            Assert.Equal(guid, Preferences.stationGUID);

            Assert.True(Authorization.TryAuthorizeStation(1));
            Assert.Equal(naziv, AppCredentials.stationName);
            Assert.Equal(Environment.MachineName, AppCredentials.stationCompName);
            // The open log row for this sign-in is found by stnACTlogID and must name the same
            // station.
            int logID = AppCredentials.stnACTlogID.Value;
            Assert.Equal((short)AppCredentials.stationID, Convert.ToInt16(TestDb.Scalar(
                "SELECT [stnID] FROM [dbo].[DnevnikAktivnostiStanica] WHERE [stnACTlogID] = @p0 AND [vremeOdjave] IS NULL", logID)));

            Assert.True(Authorization.TryDeauthorizeStation());
            Assert.Null(AppCredentials.stationID);
            // After sign-out the same row has vremeOdjave filled.
            Assert.NotNull(TestDb.Scalar("SELECT [vremeOdjave] FROM [dbo].[DnevnikAktivnostiStanica] WHERE [stnACTlogID] = @p0", logID));
        }

        [Fact]
        public void StationSignInRules()
        {
            short stnID = RegisterAndAuthorize();
            // Registering again keeps the station; a renamed computer is put right on sign-in.
            Assert.True(Authorization.TryRegisterStation("Drugo ime", 1));
            // The stored computer name is changed directly in the table, so the next sign-in has
            // to write Environment.MachineName back.
            TestDb.Scalar("UPDATE [dbo].[Stanice] SET [computerName] = @p0 WHERE [stnID] = @p1", "STARI-RACUNAR", stnID);
            Assert.True(Authorization.TryAuthorizeStation(1));
            Assert.Equal(stnID, AppCredentials.stationID);
            Assert.Equal(Environment.MachineName, TestDb.Scalar("SELECT [computerName] FROM [dbo].[Stanice] WHERE [stnID] = @p0", stnID));

            // Another type, or a GUID that was never registered, is refused.
            Assert.False(Authorization.TryAuthorizeStation(2));
            Preferences.generateAndSaveNewGUID();
            TestDb.UsePreferences();
            Assert.False(Authorization.TryAuthorizeStation(1));
        }

        [Fact]
        public void WorkerLogsInOpensAModuleAndLogsOut()
        {
            RegisterAndAuthorize();
            // AddWorker(2) makes a worker who passes with 1 and with 2 as the last argument. The
            // AddWorker(1) worker in the next test fails with 2.
            string login = TestDb.AddWorker(2);
            Assert.True(Authorization.TryLogin(login, "lozinka", 1));
            Assert.Equal("Radnik " + login, Authorization.credentials.username);
            Assert.True(Authorization.CheckCredentials(login, "lozinka", 2));

            Assert.True(Authorization.TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA.Prijem));
            int stmodLogID = Authorization.credentials.stmodLogID.Value;
            // For the Prijem module, the open row in DnevnikPrijavaModula records 1 as logApModID.
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar(
                "SELECT [logApModID] FROM [dbo].[DnevnikPrijavaModula] WHERE [stmodLogID] = @p0 AND [vremeOdjave] IS NULL", stmodLogID)));
            Assert.True(Authorization.TryDeAuthModule());
            Assert.Null(Authorization.credentials.stmodLogID);

            int stkLogID = AppCredentials.stkLogId.Value;
            Assert.True(Authorization.TryLogout());
            Assert.NotNull(TestDb.Scalar("SELECT [vremeOdjave] FROM [dbo].[DnevnikPrijavaStanica] WHERE [stkLogID] = @p0", stkLogID));
            // A second logout, with no worker signed in, returns false instead of throwing.
            Assert.False(Authorization.TryLogout());
        }

        [Fact]
        public void WrongPasswordOrMissingPrivilegeIsRefused()
        {
            RegisterAndAuthorize();
            string login = TestDb.AddWorker(1);
            Assert.False(Authorization.TryLogin(login, "pogresna", 1));
            Assert.False(Authorization.TryLogin(login, "lozinka", 2));
            Assert.False(Authorization.CheckCredentials(login, "pogresna", 1));
            Assert.False(Authorization.CheckCredentials(login, "lozinka", 2));

            // A module cannot be opened once the worker's log is closed.
            Assert.True(Authorization.TryLogin(login, "lozinka", 1));
            // With the worker's log row closed directly, TryAuthModule throws
            // InvalidOperationException rather than returning false, and TryLogout then fails as
            // well.
            TestDb.Scalar("UPDATE [dbo].[DnevnikPrijavaStanica] SET [vremeOdjave] = GETDATE() WHERE [stkLogID] = @p0", AppCredentials.stkLogId);
            Assert.Throws<InvalidOperationException>(() => Authorization.TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA.Odvajanje));
            Assert.False(Authorization.TryLogout());
        }
    }
}

/*
 * Holds a signed-in user's identity and the current station and session log IDs. Per-user values
 * are instance properties, while the station data and the user session log ID are static and
 * shared across the whole process.
 */
using System;

namespace SolviTec.AAA
{
    public class AppCredentials
    {
        public AppCredentials() { }

        public AppCredentials(String Login, String Password, byte PrivilegeID)
        {
            login = Login;
            // Only the hash from CryptoUtils.Hash is kept; the plain password is not stored.
            phash = CryptoUtils.Hash(Password);
            privID = PrivilegeID;
        }

        public Int16 uID { get; set; }

        public string login { get; set; }

        public string phash { get; set; }

        public string username { get; set; }

        public Byte privID { get; set; }

        public Int32? stmodLogID { get; set; }

        public Int16? logApModID { get; set; }

        public static Int32? stkLogId { get; set; }

        public static Int32? stnACTlogID { get; set; }

        public static Int16? stationID { get; set; }

        public static String stationName { get; set; }

        public static String stationCompName { get; set; }
    }
}

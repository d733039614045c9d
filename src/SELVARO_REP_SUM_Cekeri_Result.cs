/*
 * Holds one result row as plain get/set properties with no logic; dokID, minvreme, maxvreme,
 * vrednost and ukupnaMasa may be null, while logApModID and uID always carry a value.
 */
namespace SolviTec
{
    using System;

    public class SELVARO_REP_SUM_Cekeri_Result
    {
        public Nullable<int> dokID { get; set; }
        public short logApModID { get; set; }
        public byte[] maxversion { get; set; }
        public Nullable<System.DateTime> minvreme { get; set; }
        public Nullable<System.DateTime> maxvreme { get; set; }
        public short uID { get; set; }
        public string uName { get; set; }
        public string dokument { get; set; }
        public Nullable<decimal> vrednost { get; set; }
        public Nullable<decimal> ukupnaMasa { get; set; }
    }
}

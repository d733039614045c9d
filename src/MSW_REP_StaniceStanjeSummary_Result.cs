/*
 * Plain data shape for one result row that puts stnID and nazivStanice beside uName and uID and
 * beside logApModID and nazivModula, each group with its own log id and byte array. The three
 * arrays das_version, dps_version and dpm_version share their prefixes with dasV, dpsV and dpmV in
 * MSW_REP_PromeneListeStanica_Result.
 */
namespace SolviTec
{
    using System;

    public class MSW_REP_StaniceStanjeSummary_Result
    {
        public Nullable<short> stnID { get; set; }
        public string nazivStanice { get; set; }
        public Nullable<int> stnACTlogID { get; set; }
        public byte[] das_version { get; set; }
        public Nullable<int> stkLogID { get; set; }
        public string uName { get; set; }
        public Nullable<short> uID { get; set; }
        public byte[] dps_version { get; set; }
        public Nullable<int> stmodLogID { get; set; }
        public Nullable<short> logApModID { get; set; }
        public string nazivModula { get; set; }
        public byte[] dpm_version { get; set; }
    }
}

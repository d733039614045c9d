/*
 * Same columns as MSW_REP_DPD_Cekeri_SUM_Izdavanje_Result: nullable ids dokLogID, dokID,
 * stmodLogID and parentID, a byte-array version, a nullable vreme and brojDokumenta.
 */
namespace SolviTec
{
    using System;

    public class MSW_REP_DPD_Pikeri_SUM_Odvajanje_Result
    {
        public Nullable<int> dokLogID { get; set; }
        public Nullable<int> dokID { get; set; }
        public byte[] version { get; set; }
        public Nullable<System.DateTime> vreme { get; set; }
        public Nullable<int> stmodLogID { get; set; }
        public Nullable<int> parentID { get; set; }
        public string brojDokumenta { get; set; }
    }
}

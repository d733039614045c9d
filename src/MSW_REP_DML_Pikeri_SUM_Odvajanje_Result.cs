/*
 * Same shape as MSW_REP_DML_Cekeri_SUM_Izdavanje_Result, with pikirano in place of odvojeno: two
 * nullable timestamps, two nullable decimals, a byte-array verzija and a nullable broj.
 */
namespace SolviTec
{
    using System;

    public class MSW_REP_DML_Pikeri_SUM_Odvajanje_Result
    {
        public Nullable<System.DateTime> minvr { get; set; }
        public Nullable<System.DateTime> maxvr { get; set; }
        public Nullable<decimal> pikirano { get; set; }
        public Nullable<decimal> trazeno { get; set; }
        public byte[] verzija { get; set; }
        public Nullable<int> broj { get; set; }
    }
}

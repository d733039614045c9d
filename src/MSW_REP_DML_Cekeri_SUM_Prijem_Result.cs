/*
 * Plain data shape for one result row with two nullable timestamps, a nullable decimal primljeno
 * and a byte-array version.
 */
namespace SolviTec
{
    using System;

    public class MSW_REP_DML_Cekeri_SUM_Prijem_Result
    {
        public Nullable<System.DateTime> minvreme { get; set; }
        public Nullable<System.DateTime> maxvreme { get; set; }
        public Nullable<decimal> primljeno { get; set; }
        public byte[] version { get; set; }
    }
}

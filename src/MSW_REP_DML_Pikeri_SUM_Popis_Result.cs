/*
 * Plain data shape for one result row: nullable minvreme and maxvreme timestamps, a nullable
 * decimal popisano, a byte-array verzija and a nullable broj.
 */
namespace SolviTec
{
    using System;

    public class MSW_REP_DML_Pikeri_SUM_Popis_Result
    {
        public Nullable<System.DateTime> minvreme { get; set; }
        public Nullable<System.DateTime> maxvreme { get; set; }
        public Nullable<decimal> popisano { get; set; }
        public byte[] verzija { get; set; }
        public Nullable<int> broj { get; set; }
    }
}

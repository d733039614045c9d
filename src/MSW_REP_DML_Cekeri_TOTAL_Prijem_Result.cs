/*
 * Plain data shape for one result row of three nullable decimals, any of which may be absent.
 */
namespace SolviTec
{
    using System;

    public class MSW_REP_DML_Cekeri_TOTAL_Prijem_Result
    {
        public Nullable<decimal> primljeno { get; set; }
        public Nullable<decimal> maxpr { get; set; }
        public Nullable<decimal> potrebno { get; set; }
    }
}

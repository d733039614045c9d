/*
 * Holds a single nullable decimal result column, maxpopisano, which may be absent.
 */
namespace SolviTec
{
    using System;

    public class MSW_REP_DML_Pikeri_TOTAL_Popis_Result
    {
        public Nullable<decimal> maxpopisano { get; set; }
    }
}

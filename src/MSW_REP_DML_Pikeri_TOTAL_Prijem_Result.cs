namespace SolviTec
{
    using System;

    /// <summary>
    /// Holds one result row of two nullable decimals, ulozeno and maxul.
    /// </summary>
    public class MSW_REP_DML_Pikeri_TOTAL_Prijem_Result
    {
        public Nullable<decimal> ulozeno { get; set; }
        public Nullable<decimal> maxul { get; set; }
    }
}

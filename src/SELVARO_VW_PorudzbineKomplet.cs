/*
 * Holds one row as plain properties: int keys paID and pID, the text adrpolice, and three decimals
 * odvojeno, nedostaje and neodstampano that may each be null.
 */
namespace SolviTec
{
    using System;
    
    public class SELVARO_VW_PorudzbineKomplet
    {
        public int paID { get; set; }
        public int pID { get; set; }
        public string adrpolice { get; set; }
        public Nullable<decimal> odvojeno { get; set; }
        public Nullable<decimal> nedostaje { get; set; }
        public Nullable<decimal> neodstampano { get; set; }
    }
}

/*
 * Second part of the partial MSW_VW_ZadaciKomplet, adding slot, prefiksAdrese and the nullable
 * granicnaTezina, ukMasa and pikova columns to the same type.
 */
namespace SolviTec
{
    using System;
    
    public partial class MSW_VW_ZadaciKomplet
    {
        public string slot { get; set; }
        public string prefiksAdrese { get; set; }
        public Nullable<decimal> granicnaTezina { get; set; }
        public Nullable<decimal> ukMasa { get; set; }
        public Nullable<int> pikova { get; set; }
    }
}

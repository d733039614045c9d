/*
 * Holds one row as plain properties with no logic; primljeno, ulozeno and zaUlaganje are decimals
 * that always carry a value, while priDobID and zstID may be null.
 */
namespace SolviTec
{
    using System;
    
    public class SELVARO_VW_Ulaganja
    {
        public int prID { get; set; }
        public string brojPrijema { get; set; }
        public string brojIsporukeDob { get; set; }
        public Nullable<int> priDobID { get; set; }
        public byte stID { get; set; }
        public Nullable<byte> zstID { get; set; }
        public int linija { get; set; }
        public decimal primljeno { get; set; }
        public decimal ulozeno { get; set; }
        public decimal zaUlaganje { get; set; }
    }
}

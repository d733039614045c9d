/*
 * One row under a paID, with kpID, stnID, inkol and outkol amounts and vreme; syncOrders groups
 * these rows by paID into each line's PZKorpe.
 */
namespace SolviTec
{
    using System;
    
    public class PorudzbineZadaciLinijeKorpe
    {
        public short kpID { get; set; }
        public int paID { get; set; }
        public short stnID { get; set; }
        public decimal inkol { get; set; }
        public decimal outkol { get; set; }
        public System.DateTime vreme { get; set; }
        public byte[] version { get; set; }
    }
}

/*
 * One line of a PorudzbineSignalling, keyed by paID and tied to it by pID. It holds brReda,
 * article and unit ids, three required decimals (trazeno, odvojeno and odstampano) and a version.
 * syncOrders sorts these lines by brReda and joins baskets to them through paID.
 */
namespace SolviTec
{
    using System;
    
    public class PorudzbineRazmena
    {
        public int paID { get; set; }
        public int pID { get; set; }
        public int brReda { get; set; }
        public int artID { get; set; }
        public short jmID { get; set; }
        public decimal trazeno { get; set; }
        public decimal odvojeno { get; set; }
        public decimal odstampano { get; set; }
        public Nullable<System.DateTime> tlastchange { get; set; }
        public byte[] version { get; set; }
    
        public virtual Artikli Artikli { get; set; }
        public virtual JediniceMere JediniceMere { get; set; }
        public virtual PorudzbineSignalling PorudzbineSignalling { get; set; }
        public virtual PorudzbineZadaciLinije PorudzbineZadaciLinije { get; set; }
    }
}

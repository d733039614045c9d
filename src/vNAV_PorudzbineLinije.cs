/*
 * Line shape with its own paID, the parent pID, oNo_ and Line_No_, an item No_, a sifraJM text,
 * the quantity to ship and the shipped quantity, a start time, an optional completion time, and a
 * byte StatusID with its status text.
 */
namespace SolviTec
{
    using System;

    public class vNAV_PorudzbineLinije
    {
        public int paID { get; set; }
        public int pID { get; set; }
        public string oNo_ { get; set; }
        public int Line_No_ { get; set; }
        public string No_ { get; set; }
        public string sifraJM { get; set; }
        public decimal Qty__to_Ship { get; set; }
        public decimal Shipped_Qty { get; set; }
        public System.DateTime Time_Started { get; set; }
        public Nullable<System.DateTime> Time_Complete { get; set; }
        public byte StatusID { get; set; }
        public string status { get; set; }
    }
}

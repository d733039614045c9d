/*
 * Link row pairing a popID with an stnID, with a dodeljen time and a nepAdrese flag.
 */
namespace SolviTec
{
    using System;
    
    public class PopisiStanice
    {
        public int popID { get; set; }
        public short stnID { get; set; }
        public System.DateTime dodeljen { get; set; }
        public bool nepAdrese { get; set; }
    }
}

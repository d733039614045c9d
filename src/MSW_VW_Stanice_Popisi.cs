/*
 * Row shape with a required stnID and nazivStanice, and a popID and nepAdrese that are nullable
 * here although PopisiStanice holds them as non-nullable values.
 */
namespace SolviTec
{
    using System;
    
    public class MSW_VW_Stanice_Popisi
    {
        public short stnID { get; set; }
        public string nazivStanice { get; set; }
        public Nullable<int> popID { get; set; }
        public Nullable<bool> nepAdrese { get; set; }
    }
}

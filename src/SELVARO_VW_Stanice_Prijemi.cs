/*
 * Holds one row as plain properties: stnID, nazivStanice and sttpID always have a value, while
 * prID and priDobID are null when the row has none.
 */
namespace SolviTec
{
    using System;
    
    public class SELVARO_VW_Stanice_Prijemi
    {
        public short stnID { get; set; }
        public string nazivStanice { get; set; }
        public byte sttpID { get; set; }
        public Nullable<int> prID { get; set; }
        public Nullable<int> priDobID { get; set; }
    }
}

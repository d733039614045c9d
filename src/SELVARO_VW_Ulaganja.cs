namespace SolviTec
{
    public class SELVARO_VW_Ulaganja
    {
        public int prID { get; set; }
    }
}

namespace SolviTec
{
    public class SELVARO_VW_Ulaganja_DML
    {
        public int przaID { get; set; }
        public int prID { get; set; }
    }
}

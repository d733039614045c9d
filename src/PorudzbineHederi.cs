namespace SolviTec
{
    public class PorudzbineHederi
    {
        public int pID { get; set; }
    }
}

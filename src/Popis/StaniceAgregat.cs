/*
 * Describes one station as seen from the selected count, as built by ReloadStanice; ToString
 * returns BEZ NAZIVA when the name is null, so list controls always show text.
 */
namespace SolviTec.Popis
{
    public class StaniceAgregat
    {
        public short? stnID { get; set; }
        public string nazivStanice { get; set; }
        public bool dodeljena { get; set; }
        public bool nepoznateAdrese { get; set; }
        public int? dokumenata { get; set; }
        public int? linija { get; set; }
        public int? artikala { get; set; }

        public override string ToString()
        {
            if (nazivStanice == null) return "BEZ NAZIVA";
            else return nazivStanice;
        }
    }
}

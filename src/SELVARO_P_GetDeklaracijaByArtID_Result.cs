/*
 * Holds one result row as plain get/set properties with no logic: an int artID, seven text fields
 * and a kodJID short that is null when the row gives none.
 */
namespace SolviTec
{
    using System;

    public class SELVARO_P_GetDeklaracijaByArtID_Result
    {
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string adrpolice { get; set; }
        public string adrpolice2 { get; set; }
        public string ProizvOpis { get; set; }
        public string dobavljac { get; set; }
        public string drzava { get; set; }
        public Nullable<short> kodJID { get; set; }
    }
}

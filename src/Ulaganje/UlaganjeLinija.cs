/*
 * Two data classes for one line. UlaganjeLinija carries identifiers, addresses, quantities and
 * versions, and derives ulAdresaStatus by comparing adrpoliceUl with adrpolice1 and adrpolice2.
 * UlaganjeLinijaAgregat extends it with sifraJM, quantity totals and the lists of addresses and
 * stations.
 */
using System;
using System.Collections.Generic;

namespace SolviTec.Ulaganje
{
    public class UlaganjeLinija
    {
        public int prID { get; set; }
        public int praID { get; set; }
        public int brReda { get; set; }
        public string brojPrijema { get; set; }
        public int artID { get; set; }
        public int jmID { get; set; }
        public string artikal { get; set; }
        public string artikalno { get; set; }
        /// <summary>
        /// Pozitivna/prva Adresa police koja je iskazana u ovoj liniji prijema
        /// </summary>
        public string adrpolice1 { get; set; }
        public string adrpolice2 { get; set; }
        public decimal? faktorp { get; set; }
        public byte[] LVersion { get; set; }

        public int przaID { get; set; }
        public Int16? stnID { get; set; }
        public string adrpoliceUl { get; set; }

        /// <summary>
        /// Pronalazi adresu za ulaganje i određuje da li je adresa ostvarena ili ne.
        /// </summary>
        public string ulAdresaStatus
        { 
            // Returns "1" when adrpoliceUl equals adrpolice1, "2" when it equals only adrpolice2,
            // "N" when it matches neither, and null when adrpoliceUl is null. Matching is ordinal
            // and case-sensitive, and "1" wins if both addresses equal it.
            get 
            {
                try
                {
                    if( adrpoliceUl != null)
                    {
                        if(adrpoliceUl == adrpolice1) return "1";
                        if (adrpoliceUl == adrpolice2) return "2";
                        return "N";
                    }
                    return null;
             
                }
                catch(Exception)
                {
                    return "N/A"; 
                }
            }
        }

        public decimal? ulozeno { get; set; }
        public DateTime vremeUl { get; set; }

        public string stationName { get; set; }
        public byte[] ZVersion { get; set; }
    }

    public class UlaganjeLinijaAgregat: UlaganjeLinija
    {
        public string sifraJM { get; set; }
        public decimal? primljeno { get; set; }
        public decimal? potrebno { get; set; }
        public decimal? neprimljeno{ get; set;}
        public decimal? neulozeno { get; set; }
        public decimal? netoMasa { get; set; }

        /// <summary>
        /// The counts are set apart from their sequences; nothing here keeps ukupnoAdresaUL equal
        /// to the number of adreseUL, or ukupnoStanica to that of stanice.
        /// </summary>
        public int ukupnoAdresaUL { get; set; }
        public IEnumerable<string> adreseUL { get; set; }

        public int ukupnoStanica { get; set; }
        public IEnumerable<short> stanice { get; set; }

    }
}

namespace SolviTec.SELVAROArtikli
{
    using System.Collections.Generic;

    /// <summary>
    /// Klasa koja definiše deklaraciju artikla sa svim podacima koji se ispisuju.
    /// </summary>
    public class DeklaracijaData
    {
        /// <summary>
        /// Podrazumevani konstruktor sa inicijalizacijom.
        /// </summary>
        public DeklaracijaData()
        {
            // deljena false and both codes null form the start state. A null code matches only a
            // null request in the cache lookup.
            deljena = false;
            tipID = null;
            kodJID = null;
        }

        /// <summary>
        /// Klasa koja omogućava definiciju komparatora za deklaracije
        /// tako da se proverava jedinstvenost po polju: ArtikalID.
        /// </summary>
        public class KomparatorByArtID : IEqualityComparer<DeklaracijaData>
        {
            /// <summary>
            /// Storage metoda za proveru ekvivalentosti dva objekta.
            /// </summary>
            /// <param name="x">Prvi objekat.</param>
            /// <param name="y">Drugi objekat.</param>
            /// <returns>Da li su isti ili ne u smislu jedinstvenosti ArtikalaID polja.</returns>
            public bool Equals(DeklaracijaData x, DeklaracijaData y)
            {
                // Equality uses artID alone, so declarations for the same article with different
                // kodJID or tipID count as one. Two nulls are equal, while a null and a non-null
                // are not.
                if (x != null && y != null)
                {
                    return x.artID == y.artID;
                }
                else if (x == null && y == null)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Storage metoda za definiciju hash koda objekta.
            /// </summary>
            /// <param name="obj">OBjekat nad kojim se izračunava hash code.</param>
            /// <returns>Hash kod objekta.</returns>
            public int GetHashCode(DeklaracijaData obj)
            {
                // Null hashes to -1, which agrees with Equals treating all nulls as equal.
                return obj != null ? obj.artID.GetHashCode() : -1;
            }
        }

        /// <summary>
        /// Naziv prikazan izgledu deklaracije - kratki.
        /// </summary>
        public string artikalno { get; set; }    
    
        /// <summary>
        /// Puni naziv prikazan na deklaraciji.
        /// </summary>
        public string artikal { get; set; }

        /// <summary>
        /// ID da bi se povezao artikal sa deklaracijom - po nazivu treba.
        /// </summary>
        public int artID { get; set; }

        /// <summary>
        /// Jedinični broj barkoda 
        /// </summary>
        public byte[] barkod { get; set; }

        /// <summary>
        /// String format barkoda
        /// </summary>
        public string barkodstr { get; set; }

        /// <summary>
        /// Broj police.
        /// </summary>
        public string brojPolice { get; set; }

        /// <summary>
        /// Broj police -sprat.
        /// </summary>
        public string brojPolice2 { get; set; }

        /// <summary>
        /// Da li ovde počinje neki skup robe.
        /// </summary>
        public bool deljena { get; set; }

        /// <summary>
        /// ID barkoda u bazi.
        /// </summary>
        public int bkID { get; set; }

        /// <summary>
        /// Šifra jezika
        /// </summary>
        public short? tipID { get; set; }

        /// <summary>
        /// ID tip artikla
        /// </summary>
        public short? kodJID { get; set; }

        /// <summary>
        /// ID promene ili prijema -> dokument u svom stateu
        /// </summary>
        public int praID { get; set; }

        /// <summary>
        /// Order kojim će se deklaracija štampati.
        /// </summary>
        public int? ordinal { get; set; }

        /// <summary>
        /// Za šta se artikal upotrebljava.
        /// </summary>
        public string primena { get; set; }

        /// <summary>
        /// Proizvođač artikla.
        /// </summary>
        public string proizvodjac { get; set; }

        /// <summary>
        /// Broj kopija koje treba odštampati.
        /// </summary>
        public short brojKopija { get; set; }

        /// <summary>
        /// Zemlja porekla artikla.
        /// </summary>
        public string zemlja { get; set; }

        /// <summary>
        /// Da li je deklaracija odštampana.
        /// </summary>
        public bool odstampana { get; set; }

        /// <summary>
        /// Storage metoda za dobijanje reprezentativnog stringa za objekat.
        /// </summary>
        /// <returns>naziv objekta.</returns>
        public override string ToString()
        {
            // Null parts print as empty, so artikalno "A1" with artikal null gives "A1-".
            return artikalno + "-" + artikal;
        }
    }
}

/*
 * Groups byte-backed enums nested in one class, naming the numeric codes. ESTAPOP, ESTATPOR and
 * ESTATPRI share names for 0 to 4, differ at 5, and only ESTATPRI has 6. ESTATADR uses 0 to 2 and
 * 255, and ESTATZAD numbers its names from 0 to 5.
 */
namespace SolviTec
{
    public class StatusiEnum
    {
        
        public enum ESTAPOP:byte
        {
            Nepoznat=0,
            Nov = 1,
            Aktivan=2,
            Suspendovan=3,
            Zatvoren=4,
            Predat=5
        }

        /// <summary>
        /// Values 3 to 254 have no name here, but casting a byte in that range still succeeds and
        /// yields an unnamed value.
        /// </summary>
        public enum ESTATADR : byte
        {
            Nedefinisana = 0,
            Primarna = 1,
            Sekundarna = 2,
            Nepoznata = 255
        }

        public enum ESTATPOR:byte
        {
            Nepoznat = 0,
            Nov = 1,
            Aktivan = 2,
            Suspendovan = 3,
            Zatvoren = 4,
            Preuzet = 5
        }

        public enum ESTATPRI : byte
        {
            Nepoznat = 0,
            Nov = 1,
            Aktivan = 2,
            Suspendovan = 3,
            Zatvoren = 4,
            Preuzet = 5,
            ZaOdobrenje= 6
        }

        public enum ESTATZAD:byte
        {
            Nov=0,
            ZaObradu=1,
            UObradi=2,
            Suspendovan=3,
            Potvrđen=4,
            OtkazanaObrada=5
        }
    }
}

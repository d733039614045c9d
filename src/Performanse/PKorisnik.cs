/*
 * Holds one user's id, name, an optional number and up to seven SkupPodataka activity sets, and
 * reports their combined points. totalPoints is recomputed from the sets on each read and nothing
 * is cached, so replacing a set shows up at once.
 */
using System;
using System.Security;

namespace SolviTec.Performanse
{
    public class PKorisnik
    {
        int _uID;
        public int uID { get { return _uID; } set { _uID = value; } }

        string _imeKorisnika;
        public string imeKorisnika { get { return _imeKorisnika; } set { _imeKorisnika = value; } }

        SkupPodataka _ulazStanica;
        SkupPodataka _ulazTerminalSve;
        SkupPodataka _ulazTerminalOk;
        SkupPodataka _ulazTerminalManjak;
        SkupPodataka _ulazTerminalVisak;
        SkupPodataka _izlazStanica;
        SkupPodataka _izlazTerminal;
        SkupPodataka _popisTerminal;
        decimal? _numdata;
        public decimal? numdata { get { return _numdata; } set { _numdata = value; } }
        public PKorisnik() { }

        public SkupPodataka UlazStanica { get { return _ulazStanica; } set { _ulazStanica = value; } }
        public SkupPodataka UlazTerminalOk { get { return _ulazTerminalOk; } set { _ulazTerminalOk = value; } }
        public SkupPodataka UlazTerminalManjak { get { return _ulazTerminalManjak; } set { _ulazTerminalManjak = value; } }
        public SkupPodataka UlazTerminalVisak { get { return _ulazTerminalVisak; } set { _ulazTerminalVisak = value; } }
        public SkupPodataka IzlazStanica { get { return _izlazStanica; } set { _izlazStanica = value; } }
        public SkupPodataka IzlazTerminal { get { return _izlazTerminal; } set { _izlazTerminal = value; } }
        public SkupPodataka PopisTerminal { get { return _popisTerminal; } set { _popisTerminal = value; } }

        public decimal totalPoints { get { return calcTotalPoints(); } }

        private decimal calcTotalPoints()
        {
            decimal poeni = 0m;
            try
            {
                // A null set adds 0; e.g. UlazStanica 10, IzlazStanica 2.5 and the rest null give
                // 12.5. Any exception, such as a decimal overflow, is swallowed and the sum
                // reached so far is returned.
                poeni += UlazStanica?.zbirPoena ?? 0m;
                poeni += UlazTerminalOk?.zbirPoena ?? 0m;
                poeni += UlazTerminalManjak?.zbirPoena ?? 0m;
                poeni += UlazTerminalVisak?.zbirPoena ?? 0m;
                poeni += IzlazStanica?.zbirPoena ?? 0m;
                poeni += IzlazTerminal?.zbirPoena ?? 0m;
                poeni += PopisTerminal?.zbirPoena ?? 0m;
            }
            catch(Exception e)
            { }
            

            return poeni;
        }
    }
}

/*
 * Groups one activity's metrics, each a PTuple, under an activity type, a terminal type, a name
 * and a description, and sums their points on demand for PKorisnik. The sum covers BrojPikova,
 * Masa, BrojDokumenata and BrojLinija; Kolicina is kept but does not enter it.
 */
using System;

namespace SolviTec.Performanse
{
    public class SkupPodataka
    {
        PTipoviAktivnosti _tipAktivnosti;
        public PTipoviAktivnosti TipAktivnosti { get { return _tipAktivnosti; } set { _tipAktivnosti = value; } }
        PTipoviTerminala _tipTerminala;
        public PTipoviTerminala TipTerminala { get { return _tipTerminala; } set { _tipTerminala = value; } }

        string _naziv;
        public string Naziv { get { return _naziv; } set { _naziv = value; } }
        string _opis;
        public string Opis { get { return _opis; } set { _opis = value; } }

        PTuple _kolicina;
        public PTuple Kolicina { get { return _kolicina; } set { _kolicina = value; } }

        PTuple _brojPikova;
        public PTuple BrojPikova { get { return _brojPikova; } set { _brojPikova = value; } }

        PTuple _masa;
        public PTuple Masa { get { return _masa; } set { _masa = value; } }

        PTuple _brojDokumenata;
        public PTuple BrojDokumenata { get { return _brojDokumenata; } set { _brojDokumenata = value; } }

        PTuple _brojLinija;
        public PTuple BrojLinija { get { return _brojLinija; } set { _brojLinija = value; } }


        public decimal? zbirPoena { get { return calcZbirPoena(); } }

        private decimal? calcZbirPoena()
        {
            // Each missing metric adds 0, and zp starts at 0 and never becomes null, so a value is
            // returned despite the nullable type. An overflow is swallowed and the partial sum
            // returned.
            decimal? zp = 0m;
            try
            {
                zp += BrojPikova?.poen ?? 0m;
                zp += Masa?.poen ?? 0m;
                zp += BrojDokumenata?.poen ?? 0m;
                zp += BrojLinija?.poen ?? 0m;
                
            }
            catch (Exception e)
            { }

            return zp;
        }
    }
}

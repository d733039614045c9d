/*
 * Holds one measured activity metric: a target, an achieved amount, a time in seconds and two
 * coefficients, plus a name and description. Every derived value is recomputed on each read. It
 * falls back to 0 when an input it needs is null, when the target or time is not positive, or when
 * the arithmetic throws.
 */
using System;

namespace SolviTec.Performanse
{
    public class PTuple
    {
        decimal? _zadato;
        public decimal? zadato { get { return _zadato; } set { _zadato = value; } }
        decimal? _ispunjeno;
        public decimal? ispunjeno { get { return _ispunjeno; } set { _ispunjeno = value; } }

        decimal? _ispunjenoP;
        /// <summary>
        /// Achieved divided by target; e.g. 30 of 40 gives 0.75.
        /// </summary>
        public decimal? ispunjeno_p { get { return calcIspunjeno_P(); } }

        long? _vreme;
        public long? vreme { get { return _vreme; } set { _vreme = value; } }

        /// <summary>
        /// Plain seconds-to-hours with no rounding: 5400 gives 1.5, and null stays null.
        /// </summary>
        public decimal? vremeH { get { return (_vreme != null) ? (decimal)_vreme / 3600 : (decimal?)null; } }

        decimal? _ispPoSatu;
        /// <summary>
        /// Achieved per started hour: the time is rounded up to whole hours, so 30 in 5400 seconds
        /// gives 30 / 2 = 15.
        /// </summary>
        public decimal? isp_po_satu { get { return calcIspunjenoPoSatu(); } }

        decimal? _koefI ;
        public decimal? koef_i { get { return _koefI; } set { _koefI = value; } }

        decimal? _koefIP;
        public decimal? koef_i_p { get { return _koefIP; } set { _koefIP = value; } }

        /// <summary>
        /// poen is achieved times koef_i; poen_p is the fulfillment ratio times koef_i_p, so 30 of
        /// 40 with koef_i_p 2 gives 1.5.
        /// </summary>
        public decimal poen { get { return calcPoen(); } }
        public decimal poen_p { get { return calcPoen_P(); } }

        string _naziv;
        public string Naziv { get { return _naziv; } set { _naziv = value; } }
        string _opis;
        public string Opis { get { return _opis; } set { _opis = value; } }

        decimal calcPoen()
        {
            decimal poen = 0m;
            try
            {
                if(ispunjeno!=null)
                    if (koef_i != null)
                        poen = (decimal)(ispunjeno * koef_i);
            }
            catch (Exception e)
            { }

            return poen;
        }
        decimal calcPoen_P()
        {
            decimal poen = 0m;
            try
            {
                if (ispunjeno != null)
                    if (zadato != null)
                        if (koef_i_p != null)
                            poen = (decimal)((zadato > 0m) ? ispunjeno / zadato * koef_i_p : 0m);
            }
            catch (Exception e)
            { }

            return poen;
        }
        decimal calcIspunjeno_P()
        {
            decimal isp_p = 0m;
            try
            {
                if (ispunjeno != null)
                    if (zadato != null)
                        isp_p = (decimal)((zadato > 0m) ? ispunjeno / zadato : 0m);
            }
            catch (Exception e)
            { }

            return isp_p;
        }

        decimal calcIspunjenoPoSatu()
        {
            decimal isp_por_satu = 0m;
            try
            {
                if (vreme != null)
                    if (ispunjeno != null)
                        isp_por_satu = (decimal)((vreme > 0m) ? ispunjeno / Math.Ceiling((decimal)vreme / 3600) : 0m);
            }
            catch (Exception e)
            { }

            return isp_por_satu;
        }

    }
}

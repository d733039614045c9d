/*
 * Holds one order's task figures, such as line, pick and mass totals, the lowest and highest task
 * status and version, and its group, with a readable status derived from those statuses.
 */
using System;

namespace SolviTec.Zadaci
{
    public class PorudzbineZadaciAgregat
    {
        public PorudzbineSignalling porudzbina { get; set; }
        public byte? maxStatus { get; set; }
        public byte? minStatus { get; set; }
        public byte[] minZversion { get; set; }
        public byte[] maxZversion { get; set; }
        public int? linija { get; set; }
        public decimal? pikova { get; set; }
        public decimal? ukMasa { get; set; }
        public bool imaZadataka { get; set; }
        public bool imaNedodeljenih { get; set; }
        public int? pgrupaID { get; set; }
        public string grupa { get; set; }
        /// <summary>
        /// With no minStatus the order counts as Nov; otherwise maxStatus names the state. A null
        /// maxStatus throws on Value and gives the error text, while a number that is not an enum
        /// value gives null from GetName.
        /// </summary>
        public string status
        {
            get {
                if (!minStatus.HasValue)
                    return StatusiEnum.ESTATZAD.Nov.ToString();
                try
                {
                    return Enum.GetName(typeof(StatusiEnum.ESTATZAD), maxStatus.Value);
                }
                catch (Exception)
                {
                    return "GREŠKA";
                }
            }
        }
    }
}

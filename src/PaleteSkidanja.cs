/*
 * Records a nullable skinuto amount and its vremeSkidanja against one PaleteArtikli line, matched
 * by plArtID.
 */
namespace SolviTec
{
    using System;
    
    public class PaleteSkidanja
    {
        public int plSkID { get; set; }
        public int plArtID { get; set; }
        public Nullable<decimal> skinuto { get; set; }
        public System.DateTime vremeSkidanja { get; set; }
    }
}

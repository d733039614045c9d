/*
 * Entity for a row that points through priDobID to one PrijemiIsporukeDob.
 */
namespace SolviTec
{
    public class DirektnoOdvajanje
    {
        public int doID { get; set; }
        public int priDobID { get; set; }
    
        public virtual PrijemiIsporukeDob PrijemiIsporukeDob { get; set; }
    }
}

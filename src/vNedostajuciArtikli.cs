/*
 * Property-only record of two strings and a nullable integer count.
 */
namespace SolviTec
{
    public class vNedostajuciArtikli
    {
		public string art { get; set; }
		public string T { get; set; }
		public int? cnt { get; set; }
	}
}

/*
 * Data record for a complement with id, name and URI strings and three nullable doubles, so an
 * amount left unset stays null rather than 0.
 */
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
class ComplementoFacturaEspecial
{
        public string IDComplemento { get; set; }
        public string NombreComplemento { get; set; }
        public string URIComplemento { get; set; }
        public double? RetencionISR { get; set; }
        public double? RetencionIVA { get; set; }
        public double? TotalMenosRetenciones { get; set; }
}
}

/*
 * Data record for a complement with id, name and URI strings plus a list of AbonosFacturaCambiaria
 * entries, which starts empty instead of null.
 */
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
class ComplementoCambiaria
{
        public string IDComplemento { get; set; }
        public string NombreComplemento { get; set; }
        public string URIComplemento { get; set; }
        public List<AbonosFacturaCambiaria> abono { get; set; } = new List<AbonosFacturaCambiaria>();
}
}

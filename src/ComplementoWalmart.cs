/*
 * Data record of four string properties; DocumentoFel refers to one directly rather than through
 * its complementos list.
 */
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
class ComplementoWalmart
{
        public string WMNumeroVendedor { get; set; }
        public string WMNumeroOrden { get; set; }
        public string WMEnviarGLN { get; set; }
        public string WMFechaOrden { get; set; }
}
}

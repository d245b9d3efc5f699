/*
 * Plain data record of six string properties; dates and identifiers are kept as text, so nothing
 * here checks their format or range.
 */
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
class AnulacionFel
{
        public string FechaHoraAnulacion { get; set; }
        public string NITEmisor { get; set; }
        public string FechaEmisionDocumentoAnular { get; set; }
        public string IDReceptor { get; set; }
        public string NumeroDocumentoAAnular { get; set; }
        public string MotivoAnulacion { get; set; }
}
}

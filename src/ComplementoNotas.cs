/*
 * Data record of nine string properties: id, name and URI, plus fields for an origin document and
 * an adjustment reason; the issue date is kept as text and never parsed here, so any format passes
 * through unchanged.
 */
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
class ComplementoNotas
{
        public string IDComplemento { get; set; }
        public string NombreComplemento { get; set; }
        public string URIComplemento { get; set; }
        public string RegimenAntiguo { get; set; }
        public string NumeroAutorizacionDocumentoOrigen { get; set; }
        public string FechaEmisionDocumentoOrigen { get; set; }
        public string MotivoAjuste { get; set; }
        public string SerieDocumentoOrigen { get; set; }
        public string NumeroDocumentoOrigen { get; set; }
}
}

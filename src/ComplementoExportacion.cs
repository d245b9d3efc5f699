using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
/// <summary>
/// Export complement; every field is a string, and the optional ones stay null when given as "".
/// </summary>
class ComplementoExportacion
{
        public string IDComplemento { get; set; }
        public string NombreComplemento { get; set; }
        public string URIComplemento { get; set; }
        public string NombreConsignatarioODestinatario { get; set; }
        public string DireccionConsignatarioODestinatario { get; set; }
        public string CodigoConsignatarioODestinatario { get; set; }
        public string NombreComprador { get; set; }
        public string DireccionComprador { get; set; }
        public string CodigoComprador { get; set; }
        public string OtraReferencia { get; set; }
        public string Incoterm { get; set; }
        public string NombreExportador { get; set; }
        public string CodigoExportador { get; set; }
}
}

/*
 * Data record for one entry of the abono list in ComplementoCambiaria; the due date is kept as a
 * string.
 */
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
class AbonosFacturaCambiaria
{
    public int NumeroAbono { get; set; }
    public string FechaVencimiento { get; set; }
    public double MontoAbono { get; set; }
}
}

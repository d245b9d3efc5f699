/*
 * Wraps a single untyped Hashtable of key-value pairs; DocumentoFel keeps a list of these.
 */
using System.Web;
using System.Collections;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
class Adenda
{
        public Hashtable adenda { get; set; }
}
}

/*
 * Carries an operation's outcome between the XML generator, the signing call and the senders. The
 * error list starts empty, not null, though a successful signing sets it to null.
 */
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace conectorfelv2
{
    internal class Respuesta
    {
        public bool resultado { get; set; }
        public string descripcion { get; set; }
        public int cantidad_errores { get; set; }

        public List<string> errores { get; set; } = new List<string>();
        public string xml { get; set; }
        public string informacion_adicional { get; set; }

        public string tipo_operacion { get; set; }
    }
}

/*
 * Cancels documents through the library against the FelStub server shared by the FEL collection.
 * One test certifies a simple invoice, cancels it by its uuid and checks the cancellation's
 * attributes. The other cancels a random uuid that was never certified and expects a rejection
 * with empty uuid, serie and numero.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using conectorfelv2;
using Xunit;
using static conectorfelv2.Tests.Documentos;

namespace conectorfelv2.Tests
{
    [Collection("FEL")]
    public class AnulacionTests
    {
        private static string Anular(string numero_documento)
        {
            var anulacion = new RequestAnulacionFel();
            anulacion.Datos_anulacion("2026-03-06 10:00:00", "2026-03-05 14:30:00", "CF", NitEmisor, "Error en el precio", numero_documento);
            return anulacion.enviar_anulacion_fel(Usuario, Llave, "ANULACION", "", AliasPfx, LlavePfx, false);
        }

        [Fact]
        public void DocumentoCertificadoSeAnula()
        {
            string uuid = Campo(Enviar(FacturaSimple()), "uuid");

            string resultado = Anular(uuid);

            Assert.StartsWith("respuesta:true, origen:Certificador, cantidad_errores:0, descripcion:Documento anulado., uuid:" + uuid + ", ", resultado);
            // Cancellations are read in the 0.1.0 namespace, not in the 0.2.0 Dte namespace that
            // invoices use.
            XElement generales = XmlCertificado(resultado).Descendants(XNamespace.Get("http://www.sat.gob.gt/dte/fel/0.1.0") + "DatosGenerales").Single();
            // Dates given as "yyyy-MM-dd HH:mm:ss" are expected with a T separator and a -06:00
            // offset appended.
            Assert.Equal(new[] { "2026-03-06T10:00:00-06:00", NitEmisor, "2026-03-05T14:30:00-06:00", "CF", uuid, "Error en el precio" },
                new[] { "FechaHoraAnulacion", "NITEmisor", "FechaEmisionDocumentoAnular", "IDReceptor", "NumeroDocumentoAAnular", "MotivoAnulacion" }.Select(a => generales.Attribute(a).Value));
        }

        [Fact]
        public void DocumentoNuncaCertificadoNoSeAnula()
        {
            string resultado = Anular(Guid.NewGuid().ToString().ToUpper());

            Assert.StartsWith("respuesta:false, origen:Certificador, cantidad_errores:1, ", resultado);
            Assert.Contains("uuid:, serie:, numero:, ", resultado);
        }
    }
}

/*
 * Checks results that the library builds on its own: the fixed text of test_dll, and documents
 * rejected while being turned into XML. For those, the summary counts one error for each failed
 * check, lists each message, and leaves uuid empty.
 */
using conectorfelv2;
using Xunit;

namespace conectorfelv2.Tests
{
    public class ValidacionTests
    {
        [Fact]
        public void TestDllDevuelveElTextoDeLaLibreria()
        {
            Assert.Equal("Libreria de Traduccion para el API FEL de BRIVINEX", new RequestCertificacionFel().test_dll("prueba"));
        }

        [Fact]
        public void DocumentoConCampoVacioYSinDetalleSeReportaSinEnviar()
        {
            var fel = Documentos.FacturaConEncabezado();
            fel.Datos_receptor("CF", "", "01001", "", "GT", "GUATEMALA", "GUATEMALA", "Ciudad", "");
            // Totals are given but no line item, which causes the second expected error; the empty
            // NombreReceptor causes the first.
            fel.Totales("0");

            string resultado = fel.enviar_peticion_fel("USUARIO", "LLAVE", "VAL-1", "", "ALIAS", "LLAVEPFX", false);

            Assert.StartsWith("respuesta:false, origen:Traduccion de Objecto a XML, cantidad_errores:2, ", resultado);
            Assert.Contains("uuid:, ", resultado);
            Assert.Contains("El campo obligatorio [NombreReceptor] esta vacio.", resultado);
            Assert.Contains("Error, debe de existir al menos un Detalle.", resultado);
        }

        [Fact]
        public void AnulacionConCampoVacioSeReportaSinEnviar()
        {
            var anulacion = new RequestAnulacionFel();
            // Only MotivoAnulacion is empty, so exactly one error is expected.
            anulacion.Datos_anulacion("2026-03-06 10:00:00", "2026-03-05 14:30:00", "CF", Documentos.NitEmisor, "", "5D2C3B1A-0000-4000-8000-000000000001");

            string resultado = anulacion.enviar_anulacion_fel("USUARIO", "LLAVE", "VAL-2", "", "ALIAS", "LLAVEPFX", false);

            Assert.StartsWith("respuesta:false, origen:Traduccion de Objecto a XML, cantidad_errores:1, ", resultado);
            Assert.Contains("El campo obligatorio [MotivoAnulacion] esta vacio.", resultado);
        }
    }
}

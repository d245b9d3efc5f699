/*
 * Builds an invoice with one taxed line, has the library sign and certify it, and prints the
 * summary. It then builds a cancellation whose document number is read from that summary and
 * prints its result. Nothing is checked between the steps, so the cancellation is attempted even
 * when certification failed.
 */
using System;
using System.Text.RegularExpressions;
using conectorfelv2;

namespace Ejemplo
{
    /// <summary>
    /// A caller of the library: certifies one invoice, then cancels it by the uuid of the summary.
    /// The credentials are those that the README starts stubs/FelStub with.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Taken once, so the invoice's issue time and the cancellation's original-issue date
            // are the same value.
            string emision = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            RequestCertificacionFel factura = new RequestCertificacionFel();
            factura.Datos_generales("GTQ", emision, "FACT", "", "", "");
            factura.Datos_emisor("GEN", 1, "01001", "", "GT", "GUATEMALA", "GUATEMALA", "5a avenida 1-23 zona 1", "12345678", "Emisor Sociedad Anonima", "Tienda Central");
            factura.Datos_receptor("CF", "Consumidor Final", "01001", "", "GT", "GUATEMALA", "GUATEMALA", "Ciudad", "");
            factura.Frases(1, 1, "", "");
            // 2 units at 56 give 112, split into a taxable 100 and IVA of 12; the next two calls
            // repeat those 12 and 112.
            factura.Item_un_impuesto("B", "UNI", "2", "Cuaderno", 1, "56", "112", "", "112", "IVA", 1, "", "100", "12");
            factura.total_impuestos("IVA", "12");
            factura.Totales("112");
            string certificacion = factura.enviar_peticion_fel("USUARIO_PRUEBA", "LLAVE_CERTIFICADOR", "EJEMPLO-FACTURA", "", "ALIAS_PRUEBA", "LLAVE_FIRMA", false);
            Console.WriteLine(certificacion);

            // A failed certification still yields "uuid:, " in the summary, so this gives an empty
            // string, as a failed match would.
            string uuid = Regex.Match(certificacion, "uuid:([^,]*),").Groups[1].Value;
            RequestAnulacionFel anulacion = new RequestAnulacionFel();
            anulacion.Datos_anulacion(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), emision, "CF", "12345678", "Anulacion de ejemplo", uuid);
            Console.WriteLine(anulacion.enviar_anulacion_fel("USUARIO_PRUEBA", "LLAVE_CERTIFICADOR", "EJEMPLO-ANULACION", "", "ALIAS_PRUEBA", "LLAVE_FIRMA", false));
        }
    }
}

using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using conectorfelv2;
using FelStub;
using Xunit;

namespace conectorfelv2.Tests
{
    /// <summary>
    /// The parts of a document that every test fills in the same way, as a caller would, and the
    /// reading of the summary that the library returns.
    /// </summary>
    static class Documentos
    {
        public const string NitEmisor = "12345678";
        public const string Usuario = "USUARIO_PRUEBA";
        public const string Llave = "LLAVE_CERTIFICADOR";
        public const string AliasPfx = "ALIAS_PRUEBA";
        public const string LlavePfx = "LLAVE_FIRMA";
        public static readonly XNamespace Dte = "http://www.sat.gob.gt/dte/fel/0.2.0";

        public static RequestCertificacionFel FacturaConEncabezado()
        {
            var fel = new RequestCertificacionFel();
            fel.Datos_generales("GTQ", "2026-03-05 14:30:00", "FACT", "", "", "");
            fel.Datos_emisor("GEN", 1, "01001", "", "GT", "GUATEMALA", "GUATEMALA", "5a avenida 1-23", NitEmisor, "Emisor Sociedad Anonima", "Tienda Central");
            fel.Datos_receptor("CF", "Consumidor Final", "01001", "", "GT", "GUATEMALA", "GUATEMALA", "Ciudad", "");
            return fel;
        }

        /// <summary>
        /// A header, one line with IVA, its tax total and the grand total.
        /// </summary>
        public static RequestCertificacionFel FacturaSimple()
        {
            var fel = FacturaConEncabezado();
            fel.Item_un_impuesto("B", "UNI", "2", "Cuaderno", 1, "56", "112", "", "112", "IVA", 1, "", "100", "12");
            fel.total_impuestos("IVA", "12");
            fel.Totales("112");
            return fel;
        }

        public static string Enviar(RequestCertificacionFel fel, string identificador = "PRUEBA", bool genera_transaccion = false)
        {
            return fel.enviar_peticion_fel(Usuario, Llave, identificador, "", AliasPfx, LlavePfx, genera_transaccion);
        }

        /// <summary>
        /// One field of the summary, such as "uuid" in "uuid:ABC, ".
        /// </summary>
        public static string Campo(string resumen, string nombre)
        {
            return Regex.Match(resumen, nombre + ":([^,]*), ").Groups[1].Value;
        }

        /// <summary>
        /// The certified XML, which the summary carries in detalle as the certifier's JSON answer.
        /// </summary>
        public static XDocument XmlCertificado(string resumen)
        {
            string base64 = Regex.Match(resumen, "\"xml_certificado\":\"([^\"]+)\"").Groups[1].Value;
            return XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
        }
    }

    /// <summary>
    /// The stand-in signer and certifier of stubs/FelStub, on the port that App.config names.
    /// </summary>
    public class ServicioFel : IDisposable
    {
        private readonly ServidorFel servidor = new ServidorFel("http://127.0.0.1:8481/", Documentos.AliasPfx, Documentos.LlavePfx, Documentos.Usuario, Documentos.Llave);

        public ServicioFel()
        {
            servidor.Iniciar();
        }

        public void Dispose()
        {
            servidor.Detener();
        }
    }

    [CollectionDefinition("FEL")]
    public class ColeccionFel : ICollectionFixture<ServicioFel>
    {
    }
}

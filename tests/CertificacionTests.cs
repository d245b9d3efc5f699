/*
 * Certifies invoices through the library against the FelStub signer and certifier, then decodes
 * what came back to check what the library wrote. Most tests read the certified XML out of the
 * summary and compare values in the Dte namespace or in a complement's own namespace. The cases
 * cover lines with zero, one and two taxes, addenda with retailer data, four complements, the
 * transaction files written to disk, a rejection from each service, and the formatting and
 * escaping of optional data.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using conectorfelv2;
using Xunit;
using static conectorfelv2.Tests.Documentos;

namespace conectorfelv2.Tests
{
    /// <summary>
    /// The FEL collection's fixture starts the server on port 8481 once for all its tests, and
    /// xUnit does not run tests of one collection in parallel.
    /// </summary>
    [Collection("FEL")]
    public class CertificacionTests
    {
        [Fact]
        public void FacturaConFrasesLineasEImpuestosSeCertifica()
        {
            var fel = FacturaConEncabezado();
            // Phrases are expected in call order, TipoFrase 1 and then 2.
            fel.Frases(1, 1, "", "");
            fel.Frases(2, 1, "", "");
            // Three lines numbered 1 to 3 by the caller, with zero, one and two taxes; the asserts
            // count the Impuesto elements of each Item against that.
            fel.Item_sin_impuesto("S", "UNI", "1", "Servicio exento", 1, "10", "10", "", "10");
            fel.Item_un_impuesto("B", "UNI", "2", "Cuaderno", 2, "56", "112", "0", "112", "IVA", 1, "", "100", "12");
            // 1.5 gallons at 33.3333 give 50: a taxable 40.18 plus IVA of 4.82 is 45.00, and
            // PETROLEO of 5 brings the line to 50.
            fel.Item_dos_impuestos("B", "GAL", "1.5", "Gasolina", 3, "33.3333", "50", "", "50", "IVA", 1, "", "40.18", "4.82", "PETROLEO", 1, "1.5", "", "5");
            // 16.82 is the IVA of both taxed lines, 12 from Cuaderno plus 4.82 from Gasolina.
            fel.total_impuestos("IVA", "16.82");
            fel.total_impuestos("PETROLEO", "5");
            // 172 = 10 + 112 + 50, the sum of the three line totals.
            fel.Totales("172");

            string resultado = Enviar(fel);

            Assert.StartsWith("respuesta:true, origen:Certificador, cantidad_errores:0, descripcion:Documento certificado., uuid:", resultado);
            string uuid = Campo(resultado, "uuid");
            Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}$", uuid);
            XDocument xml = XmlCertificado(resultado);
            Assert.Equal(uuid, xml.Descendants(Dte + "NumeroAutorizacion").Single().Value);

            Assert.Equal(new[] { "1", "2" }, xml.Descendants(Dte + "Frase").Select(f => (string)f.Attribute("TipoFrase")));
            var items = xml.Descendants(Dte + "Item").ToList();
            Assert.Equal(new[] { "Servicio exento", "Cuaderno", "Gasolina" }, items.Select(i => i.Element(Dte + "Descripcion").Value));
            Assert.Equal(new[] { "1", "2", "3" }, items.Select(i => (string)i.Attribute("NumeroLinea")));
            Assert.Equal(new[] { 0, 1, 2 }, items.Select(i => i.Descendants(Dte + "Impuesto").Count()));
            // Of the second tax, only the short name and the element given as 1.5 are compared,
            // and 1.5 is expected as 1.50.
            Assert.Equal(new[] { "PETROLEO", "1.50" }, items[2].Descendants(Dte + "Impuesto").Last().Elements().Where(e => e.Name.LocalName != "CodigoUnidadGravable" && e.Name.LocalName != "MontoImpuesto").Select(e => e.Value));
            // Cantidad and Precio are expected padded to two decimals, while PrecioUnitario keeps
            // all four of its decimals.
            Assert.Equal(new[] { "1.50", "33.3333", "50.00" }, new[] { "Cantidad", "PrecioUnitario", "Precio" }.Select(n => items[2].Element(Dte + n).Value));
            // Tax totals are expected in the order of the total_impuestos calls, with 5 written as
            // 5.00.
            Assert.Equal(new[] { "IVA=16.82", "PETROLEO=5.00" }, xml.Descendants(Dte + "TotalImpuesto").Select(t => t.Attribute("NombreCorto").Value + "=" + t.Attribute("TotalMontoImpuesto").Value));
            Assert.Equal("172.00", xml.Descendants(Dte + "GranTotal").Single().Value);

            // Optional data given as "" is left out; a missing Descuento is written as zero.
            Assert.Equal(new[] { "FechaHoraEmision=2026-03-05T14:30:00-06:00", "CodigoMoneda=GTQ", "Tipo=FACT" }, xml.Descendants(Dte + "DatosGenerales").Single().Attributes().Select(a => a.Name + "=" + a.Value));
            Assert.Null(xml.Descendants(Dte + "Emisor").Single().Attribute("CorreoEmisor"));
            Assert.Null(xml.Descendants(Dte + "Receptor").Single().Attribute("CorreoReceptor"));
            Assert.Equal("0.00", items[0].Element(Dte + "Descuento").Value);
        }

        [Fact]
        public void AdendasConDatosDelMinoristaViajanEnElDocumento()
        {
            var fel = FacturaSimple();
            // Two addenda are collected and then attached by Agregar_adendas; the second has a
            // space in its name and an ampersand in its value.
            fel.Adendas("OrdenCompra", "OC-77");
            fel.Adendas("Codigo Cliente", "C&1");
            fel.Agregar_adendas();
            // Given after Agregar_adendas, the retailer data is still expected inside the single
            // Adenda, as a Walmart child holding the four values in argument order.
            fel.Complemento_walmart("1234", "4500012345", "7401234567890", "2026-03-01");

            string resultado = Enviar(fel);

            Assert.StartsWith("respuesta:true, ", resultado);
            XElement adenda = XmlCertificado(resultado).Descendants(Dte + "Adenda").Single();
            Assert.Equal(new[] { "1234", "4500012345", "7401234567890", "2026-03-01" }, adenda.Element("Walmart").Elements().Select(e => e.Value));
            // WM-prefixed elements must not sit directly under Adenda, only inside Walmart.
            Assert.Empty(adenda.Elements().Where(e => e.Name.LocalName.StartsWith("WM")));
            Assert.Equal("OC-77", adenda.Element("OrdenCompra").Value);
            // The space in "Codigo Cliente" is expected encoded as _x0020_ in the element name,
            // and C&1 reads back unescaped once parsed.
            Assert.Equal("C&1", adenda.Element("Codigo_x0020_Cliente").Value);

            // Without other addenda the retailer data still travels.
            var sin_adendas = FacturaSimple();
            sin_adendas.Complemento_walmart("1234", "4500012345", "7401234567890", "2026-03-01");
            // Walmart is looked up without a namespace, and WMNumeroOrden holds the second
            // argument.
            Assert.Equal("4500012345", XmlCertificado(Enviar(sin_adendas)).Descendants("Walmart").Single().Element("WMNumeroOrden").Value);
        }

        [Fact]
        public void ComplementosSeCertificanConSusDatos()
        {
            var fel = FacturaSimple();
            // Only four of the ten data arguments are non-empty, and exactly those four elements
            // are expected, in an order other than the arguments', with Incoterm written as
            // INCOTERM.
            fel.Complemento_exportacion("EXP", "EXPORTACION", "http://www.sat.gob.gt/face2/ComplementoExportaciones/0.1.0", "", "", "EXP-9", "", "Calle 1, Miami", "FOB", "", "Consignatario Inc", "", "");
            // One Abono comes before Complemento_cambiaria and one after, yet both are expected
            // inside it, numbered 1 and 2.
            fel.Abonos_factura_cambiaria("2026-04-05 08:00:00", 1, "56");
            fel.Complemento_cambiaria("CAMB", "CAMBIARIA", "http://www.sat.gob.gt/dte/fel/CompCambiaria/0.1.0");
            // 2026-5-5 and 56 are expected back as 2026-05-05 and 56.00, and the first abono loses
            // its time of day.
            fel.Abonos_factura_cambiaria("2026-5-5", 2, "56");
            // RetencionISR 5 and TotalMenosRetenciones 107 (112 less the 5 withheld) are the only
            // elements expected; the empty argument between them writes nothing.
            fel.Complemento_especial("ESP", "ESPECIAL", "http://www.sat.gob.gt/face2/ComplementoFacturaEspecial/0.1.0", "5", "", "107");
            // The date with a time, 2026-3-1 10:00, is expected as 2026-03-01, and RegimenAntiguo
            // is expected to be absent.
            fel.Complemento_notas("NOTA", "NOTAS", "http://www.sat.gob.gt/face2/ComplementoReferenciaNota/0.1.0", "2026-3-1 10:00", "Devolucion", "A1B2C3D4-0000-4000-8000-000000000001", "", "A1B2C3D4", "123");

            string resultado = Enviar(fel);

            Assert.StartsWith("respuesta:true, ", resultado);
            XDocument xml = XmlCertificado(resultado);
            // Complements are expected in the order they were added.
            Assert.Equal(new[] { "EXP", "CAMB", "ESP", "NOTA" }, xml.Descendants(Dte + "Complemento").Select(c => (string)c.Attribute("IDComplemento")));

            XNamespace cex = "http://www.sat.gob.gt/face2/ComplementoExportaciones/0.1.0";
            XElement exportacion = xml.Descendants(cex + "Exportacion").Single();
            Assert.Equal(new[] { "NombreConsignatarioODestinatario=Consignatario Inc", "DireccionConsignatarioODestinatario=Calle 1, Miami", "INCOTERM=FOB", "CodigoExportador=EXP-9" },
                exportacion.Elements().Select(e => e.Name.LocalName + "=" + e.Value));

            XNamespace cfc = "http://www.sat.gob.gt/dte/fel/CompCambiaria/0.1.0";
            Assert.Equal(new[] { "1 2026-04-05 56.00", "2 2026-05-05 56.00" },
                xml.Descendants(cfc + "Abono").Select(a => string.Join(" ", a.Elements().Select(e => e.Value))));

            XNamespace cfe = "http://www.sat.gob.gt/face2/ComplementoFacturaEspecial/0.1.0";
            Assert.Equal(new[] { "RetencionISR=5.00", "TotalMenosRetenciones=107.00" },
                xml.Descendants(cfe + "RetencionesFacturaEspecial").Single().Elements().Select(e => e.Name.LocalName + "=" + e.Value));

            XElement nota = xml.Descendants(XNamespace.Get("http://www.sat.gob.gt/face2/ComplementoReferenciaNota/0.1.0") + "ReferenciasNota").Single();
            Assert.Equal("2026-03-01", (string)nota.Attribute("FechaEmisionDocumentoOrigen"));
            Assert.Equal("A1B2C3D4 123 Devolucion", nota.Attribute("SerieDocumentoOrigen").Value + " " + nota.Attribute("NumeroDocumentoOrigen").Value + " " + nota.Attribute("MotivoAjuste").Value);
            Assert.Null(nota.Attribute("RegimenAntiguo"));
        }

        [Fact]
        public void GeneraTransaccionGuardaPeticionRespuestaYXmlCertificado()
        {
            // The transaction files go to the fixed folder C:/FEL, which the test creates first;
            // the Guid keeps each run's files apart.
            Directory.CreateDirectory("C:/FEL");
            string identificador = "TRX-" + Guid.NewGuid().ToString("N");

            // With the last argument true, the test expects three files named by the identifier
            // with _PETICION.json, _RESPUESTA.json and _XML_CERTIFICADO.xml added.
            string uuid = Campo(Enviar(FacturaSimple(), identificador, true), "uuid");

            string ruta = "C:/FEL/" + identificador;
            Assert.Contains("\"nit_emisor\":\"" + NitEmisor + "\"", File.ReadAllText(ruta + "_PETICION.json"));
            Assert.Contains("\"uuid\":\"" + uuid + "\"", File.ReadAllText(ruta + "_RESPUESTA.json"));
            Assert.Equal(uuid, XDocument.Parse(File.ReadAllText(ruta + "_XML_CERTIFICADO.xml")).Descendants(Dte + "NumeroAutorizacion").Single().Value);
        }

        /// <summary>
        /// Each case breaks one credential. The first keeps the certifier key but gives a wrong
        /// signing key, so the signer refuses. The second gives the right signing key but a wrong
        /// certifier key, so signing succeeds and the certifier refuses.
        /// </summary>
        [Theory]
        [InlineData(Llave, "OTRA_LLAVE_FIRMA", "respuesta:false, origen:Firma por parte del Emisor, cantidad_errores:1, descripcion:Alias o llave del certificado incorrectos., ")]
        [InlineData("OTRA_LLAVE", LlavePfx, "respuesta:false, origen:Certificador, cantidad_errores:1, descripcion:Usuario o llave incorrectos., ")]
        public void RechazoDelFirmanteODelCertificadorSeReporta(string llave, string llave_pfx, string inicio)
        {
            string resultado = FacturaSimple().enviar_peticion_fel(Usuario, llave, "RECHAZO", "", AliasPfx, llave_pfx, false);

            // In both cases empty uuid, serie and numero follow the description.
            Assert.StartsWith(inicio + "uuid:, serie:, numero:, ", resultado);
        }

        [Fact]
        public void DatosOpcionalesDadosSeEscribenEscapadosYConFormato()
        {
            // Every optional argument is filled in, with quotes, ampersands and angle brackets in
            // the text; the line item is added through IApifel with named arguments.
            var fel = new RequestCertificacionFel();
            // The expected attributes show the last three arguments landing as Exp=SI,
            // NumeroAcceso=100000001 and TipoPersoneria=1, written before CodigoMoneda and Tipo.
            fel.Datos_generales("GTQ", "2026-12-31 23:59:58", "FACT", "SI", "100000001", "1");
            fel.Datos_emisor("GEN", 2, "01001", "ventas@emisor.gt", "GT", "GUATEMALA", "GUATEMALA", "Zona 1", NitEmisor, "Emisor \"Uno\"", "Tienda");
            fel.Datos_receptor("CF", "Perez & Hijos <S.A.>", "01001", "compras@ph.gt", "GT", "GUATEMALA", "GUATEMALA", "Zona 'A'", "EXT");
            fel.Frases(4, 1, "2026-1", "2026-01-01");
            ((IApifel)fel).Item_sin_impuesto(BienOServicio: "B", UnidadMedida: "UNI", Cantidad: "3", Descripcion: "Tornillo 1/4\" <acero>", NumeroLinea: 1, PrecioUnitario: "0.123456", Precio: "0.37", Descuento: "0.0003", Total: "0.37");
            fel.Totales("0.37");

            var dados = XmlCertificado(Enviar(fel));
            Assert.Equal(new[] { "FechaHoraEmision=2026-12-31T23:59:58-06:00", "Exp=SI", "TipoPersoneria=1", "NumeroAcceso=100000001", "CodigoMoneda=GTQ", "Tipo=FACT" },
                dados.Descendants(Dte + "DatosGenerales").Single().Attributes().Select(a => a.Name + "=" + a.Value));
            XElement emisor = dados.Descendants(Dte + "Emisor").Single();
            Assert.Equal("ventas@emisor.gt 2 Emisor \"Uno\"", emisor.Attribute("CorreoEmisor").Value + " " + emisor.Attribute("CodigoEstablecimiento").Value + " " + emisor.Attribute("NombreEmisor").Value);
            XElement receptor = dados.Descendants(Dte + "Receptor").Single();
            Assert.Equal("Perez & Hijos <S.A.>|compras@ph.gt|EXT|Zona 'A'", string.Join("|", receptor.Attribute("NombreReceptor").Value, receptor.Attribute("CorreoReceptor").Value, receptor.Attribute("TipoEspecial").Value, receptor.Descendants(Dte + "Direccion").Single().Value));
            XElement frase = dados.Descendants(Dte + "Frase").Single();
            Assert.Equal("2026-1 2026-01-01", frase.Attribute("NumeroResolucion").Value + " " + frase.Attribute("FechaResolucion").Value);
            XElement item = dados.Descendants(Dte + "Item").Single();
            // Cantidad 3 becomes 3.00, while 0.123456 and the discount 0.0003 keep all their
            // digits; the description comes back unescaped, and no tax element is written.
            Assert.Equal(new[] { "3.00", "UNI", "Tornillo 1/4\" <acero>", "0.123456", "0.37", "0.0003", "0.37" }, item.Elements().Select(e => e.Value));
        }
    }
}

/*
 * Collects the parts of an electronic tax document through builder calls, then certifies it in one
 * send. The Datos_, Frases, Item_, total_impuestos, Totales and Complemento_ methods write into
 * the private DocumentoFel: some replace a single slot and others append to a list.
 * enviar_peticion_fel converts the document to XML, gets it signed, posts it to the certification
 * endpoint and returns a comma-separated key:value text. Afterwards it drops the document, so each
 * instance serves one send. The builder methods that return bool return true or throw; none of
 * them returns false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Collections;
using System.Text;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace conectorfelv2
{
    public class RequestCertificacionFel : IApifel
    {
        /// <summary>
        /// datos_generales, datos_emisor, datos_receptor, totales and complemento_walmart are
        /// replaced on a repeat call. frases, items, impuestos_resumen, adendas and complementos
        /// gain one entry per call, so their order follows the call order.
        /// </summary>
        private DocumentoFel documento_fel = new DocumentoFel();
        /// <summary>
        /// Adendas and Agregar_adendas share this table. The Adenda added to the document holds
        /// this same table, so entries added after Agregar_adendas still end up in the document.
        /// </summary>
        private Hashtable hash_adendas = new Hashtable();
        /// <summary>
        /// A single exchange complement kept as a field, so Abonos_factura_cambiaria can add to it
        /// whether it runs before or after Complemento_cambiaria. Both methods reach the document
        /// through the same reference.
        /// </summary>
        private ComplementoCambiaria complemento_cambiaria = new ComplementoCambiaria();

        /// <summary>
        /// Returns the same constant text on every call, whatever name is passed.
        /// </summary>
        public string test_dll(string nombre) {
            return "Libreria de Traduccion para el API FEL de BRIVINEX";
        }
        /// <summary>
        /// Builds a fresh DatosGenerales and replaces the document's block. Optional values passed
        /// as empty strings are left unset, so an empty NumeroAcceso never reaches the integer
        /// parse. A null optional passes the empty check: Convert.ToInt32(null) stores 0 in
        /// NumeroAcceso.
        /// </summary>
        public bool Datos_generales(string CodigoMoneda, string FechaHoraEmision, string Tipo, string Exportacion, string NumeroAcceso, string TipoPersoneria)
        {
            bool retorno = true;

            // The text is parsed with the current culture and rewritten with a fixed -06:00 suffix
            // that is not derived from the value.
            DateTime FH = DateTime.Parse(FechaHoraEmision);

            DatosGenerales datosgenerales = new DatosGenerales();
            datosgenerales.CodigoMoneda = CodigoMoneda;
            datosgenerales.FechaHoraEmision = FH.ToString("yyyy-MM-ddTHH:mm:ss-06:00");
            datosgenerales.Tipo = Tipo;

            if (Exportacion != "")
            {
                datosgenerales.Exportacion = Exportacion;
            }

            if (NumeroAcceso != "")
            {
                // Convert.ToInt32 throws FormatException for text such as "12a" and
                // OverflowException above 2147483647.
                datosgenerales.NumeroAcceso = Convert.ToInt32(NumeroAcceso);
            }

            if (TipoPersoneria != "")
            {
                datosgenerales.TipoPersoneria = TipoPersoneria;
            }

            this.documento_fel.datos_generales = datosgenerales;
            return retorno;
        }
        /// <summary>
        /// Replaces the issuer block. Only CorreoEmisor is optional; every other value is stored as
        /// given, empty or not. The NITEmisor stored here is the one the sender later puts in the
        /// request body.
        /// </summary>
        public bool Datos_emisor(string AfiliacionIVA, int CodigoEstablecimiento, string CodigoPostal, string CorreoEmisor, string Pais, string Departamento, string Municipio, string Direccion, string NITEmisor, string NombreEmisor, string NombreComercial)
        {
            bool retorno = true;

            DatosEmisor datosemisor = new DatosEmisor();
            datosemisor.AfiliacionIVA = AfiliacionIVA;
            datosemisor.CodigoEstablecimiento = CodigoEstablecimiento;
            datosemisor.CodigoPostal = CodigoPostal;

            if (CorreoEmisor != "")
            {
                datosemisor.CorreoEmisor = CorreoEmisor;
            }

            datosemisor.Departamento = Departamento;
            datosemisor.Direccion = Direccion;
            datosemisor.Municipio = Municipio;
            datosemisor.NITEmisor = NITEmisor;
            datosemisor.NombreComercial = NombreComercial;
            datosemisor.NombreEmisor = NombreEmisor;
            datosemisor.Pais = Pais;

            this.documento_fel.datos_emisor = datosemisor;

            return retorno;
        }
        /// <summary>
        /// Replaces the receiver block. CorreoReceptor and TipoEspecial are left unset when empty,
        /// and the rest are stored as given.
        /// </summary>
        public bool Datos_receptor(string IDReceptor, string NombreReceptor, string CodigoPostal, string CorreoReceptor, string Pais, string Departamento, string Municipio, string Direccion, string TipoEspecial)
        {
            bool retorno = true;

            DatosReceptor datosreceptor = new DatosReceptor();

            datosreceptor.CodigoPostal = CodigoPostal;

            if (CorreoReceptor != "")
            {
                datosreceptor.CorreoReceptor = CorreoReceptor;
            }
            datosreceptor.Departamento = Departamento;
            datosreceptor.Direccion = Direccion;
            datosreceptor.IDReceptor = IDReceptor;
            datosreceptor.Municipio = Municipio;
            datosreceptor.NombreReceptor = NombreReceptor;
            datosreceptor.Pais = Pais;

            if (TipoEspecial != "")
            {
                datosreceptor.TipoEspecial = TipoEspecial;
            }

            this.documento_fel.datos_receptor = datosreceptor;

            return retorno;
        }
        /// <summary>
        /// Appends a phrase entry, so two calls with the same codes produce two entries. The
        /// resolution number and date stay as text and are omitted when empty.
        /// </summary>
        public bool Frases(int frase, int escenario, string NumeroResolucion, string FechaResolucion)
        {
            bool retorno = true;

            Frases frases = new Frases();

            frases.TipoFrase = frase;
            frases.CodigoEscenario = escenario;


            if (NumeroResolucion != "")
            {
                frases.NumeroResolucion = NumeroResolucion;
            }

            if (FechaResolucion != "")
            {
                frases.FechaResolucion = FechaResolucion;
            }

            this.documento_fel.frases.Add(frases);
            return retorno;
        }

        public bool Item_un_impuesto(string BienOServicio, string UnidadMedida, string Cantidad, string Descripcion, int NumeroLinea, string PrecioUnitario, string Precio, string Descuento, string Total, string NombreCorto1, int CodigoUnidadGravable1, string CantidadUnidadesGravables1, string MontoGravable1, string MontoImpuesto1)
        {
            bool retorno = true;

            Items items = new Items();

            items.BienOServicio = BienOServicio;
            items.Cantidad = Convert.ToDouble(Cantidad);
            items.Descripcion = Descripcion;

            // An empty discount leaves the field at whatever value a new Items starts with.
            if (Descuento != "")
            {
                items.Descuento = Convert.ToDouble(Descuento);
            }

            items.NumeroLinea = NumeroLinea;
            items.Precio = Convert.ToDouble(Precio);
            items.PrecioUnitario = Convert.ToDouble(PrecioUnitario);
            items.UnidadMedida = UnidadMedida;
            items.Total = Convert.ToDouble(Total);

            ImpuestosDetalle impuestosdetalle1 = new ImpuestosDetalle();
            impuestosdetalle1.NombreCorto = NombreCorto1;
            impuestosdetalle1.CodigoUnidadGravable = CodigoUnidadGravable1;
            if (CantidadUnidadesGravables1 != "")
            {
                impuestosdetalle1.CantidadUnidadesGravables = Convert.ToDouble(CantidadUnidadesGravables1);
            }
            if (MontoGravable1 != "")
            {
                impuestosdetalle1.MontoGravable = Convert.ToDouble(MontoGravable1);
            }
            impuestosdetalle1.MontoImpuesto = Convert.ToDouble(MontoImpuesto1);
            // The tax entry's Total is the line's Total, not a separate tax amount.
            impuestosdetalle1.Total = Convert.ToDouble(Total);

            items.impuestos_detalle.Add(impuestosdetalle1);


            this.documento_fel.items.Add(items);
            return retorno;
        }
        /// <summary>
        /// Works like Item_un_impuesto but attaches two tax entries in order. Each entry gets the
        /// line Total, and the second is built from the ...2 arguments under the same optional
        /// rules.
        /// </summary>
        public bool Item_dos_impuestos(string BienOServicio, string UnidadMedida, string Cantidad, string Descripcion, int NumeroLinea, string PrecioUnitario, string Precio, string Descuento, string Total, string NombreCorto1, int CodigoUnidadGravable1, string CantidadUnidadesGravables1, string MontoGravable1, string MontoImpuesto1, string NombreCorto2, int CodigoUnidadGravable2, string CantidadUnidadesGravables2, string MontoGravable2, string MontoImpuesto2)
        {
            bool retorno = true;

            Items items = new Items();

            items.BienOServicio = BienOServicio;
            items.Cantidad = Convert.ToDouble(Cantidad);
            items.Descripcion = Descripcion;

            if (Descuento != "")
            {
                items.Descuento = Convert.ToDouble(Descuento);
            }

            items.NumeroLinea = NumeroLinea;
            items.Precio = Convert.ToDouble(Precio);
            items.PrecioUnitario = Convert.ToDouble(PrecioUnitario);
            items.UnidadMedida = UnidadMedida;
            items.Total = Convert.ToDouble(Total);

            ImpuestosDetalle impuestosdetalle1 = new ImpuestosDetalle();
            impuestosdetalle1.NombreCorto = NombreCorto1;
            impuestosdetalle1.CodigoUnidadGravable = CodigoUnidadGravable1;
            if (CantidadUnidadesGravables1 != "")
            {
                impuestosdetalle1.CantidadUnidadesGravables = Convert.ToDouble(CantidadUnidadesGravables1);
            }

            if (MontoGravable1 != "")
            {
                impuestosdetalle1.MontoGravable = Convert.ToDouble(MontoGravable1);
            }
            impuestosdetalle1.MontoImpuesto = Convert.ToDouble(MontoImpuesto1);
            impuestosdetalle1.Total = Convert.ToDouble(Total);

            items.impuestos_detalle.Add(impuestosdetalle1);

            ImpuestosDetalle impuestosdetalle2 = new ImpuestosDetalle();
            impuestosdetalle2.NombreCorto = NombreCorto2;
            impuestosdetalle2.CodigoUnidadGravable = CodigoUnidadGravable2;
            if (CantidadUnidadesGravables2 != "")
            {
                impuestosdetalle2.CantidadUnidadesGravables = Convert.ToDouble(CantidadUnidadesGravables2);
            }
            if (MontoGravable2 != "")
            {
                impuestosdetalle2.MontoGravable = Convert.ToDouble(MontoGravable2);
            }
            impuestosdetalle2.MontoImpuesto = Convert.ToDouble(MontoImpuesto2);
            impuestosdetalle2.Total = Convert.ToDouble(Total);

            items.impuestos_detalle.Add(impuestosdetalle2);

            this.documento_fel.items.Add(items);
            return retorno;
        }

        /// <summary>
        /// Appends a line item with no tax detail; its amounts follow the same parsing and
        /// empty-value rules as the taxed variants.
        /// </summary>
        public bool Item_sin_impuesto(string BienOServicio, string UnidadMedida, string Cantidad, string Descripcion, int NumeroLinea, string PrecioUnitario, string Precio, string Descuento, string Total)
        {
            bool retorno = true;

            Items items = new Items();

            items.BienOServicio = BienOServicio;
            items.Cantidad = Convert.ToDouble(Cantidad);
            items.Descripcion = Descripcion;

            if (Descuento != "")
            {
                items.Descuento = Convert.ToDouble(Descuento);
            }

            items.NumeroLinea = NumeroLinea;
            items.Precio = Convert.ToDouble(Precio);
            items.PrecioUnitario = Convert.ToDouble(PrecioUnitario);
            items.UnidadMedida = UnidadMedida;
            items.Total = Convert.ToDouble(Total);

            this.documento_fel.items.Add(items);
            return retorno;
        }
        /// <summary>
        /// Appends one tax summary per call. The amount is parsed as a double and is not checked
        /// against the item taxes.
        /// </summary>
        public bool total_impuestos(string NombreCorto, string TotalMontoImpuesto)
        {
            bool retorno = true;

            ImpuestosResumen impuestosresumen = new ImpuestosResumen();

            impuestosresumen.NombreCorto = NombreCorto;
            impuestosresumen.TotalMontoImpuesto = Convert.ToDouble(TotalMontoImpuesto);

            this.documento_fel.impuestos_resumen.Add(impuestosresumen);
            return retorno;
        }
        /// <summary>
        /// Replaces the document total. The value is taken as given, not computed from the items,
        /// so the caller keeps it consistent with them.
        /// </summary>
        public bool Totales(string GranTotal)
        {
            bool retorno = true;

            Totales totales = new Totales();

            totales.GranTotal = Convert.ToDouble(GranTotal);

            this.documento_fel.totales = totales;
            return retorno;
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException for a key already present and
        /// ArgumentNullException for a null key, so each key may be given once per instance.
        /// </summary>
        public bool Adendas(string LLave, string Valor)
        {
            bool retorno = true;
            this.hash_adendas.Add(LLave, Valor);

            return retorno;
        }
        /// <summary>
        /// Wraps the shared table in a new Adenda and appends it. Calling it twice adds two entries
        /// that point to the same table, and an empty table is added as is.
        /// </summary>
        public bool Agregar_adendas()
        {
            bool retorno = true;
            Adenda adenda = new Adenda();
            adenda.adenda = this.hash_adendas;
            this.documento_fel.adendas.Add(adenda);
            return retorno;
        }
        /// <summary>
        /// Appends an export complement. Most fields are skipped when empty, but the three
        /// identifying fields, DireccionConsignatarioODestinatario, Incoterm and
        /// NombreConsignatarioODestinatario are always stored, even as empty strings.
        /// </summary>
        public bool Complemento_exportacion(string IDComplemento, string NombreComplemento, string URIComplemento, string CodigoComprador, string CodigoConsignatarioODestinatario, string CodigoExportador, string DireccionComprador, string DireccionConsignatarioODestinatario, string Incoterm, string NombreComprador, string NombreConsignatarioODestinatario, string NombreExportador, string OtraReferencia)
        {
            bool retorno = true;
            ComplementoExportacion complementoexportacion = new ComplementoExportacion();

            complementoexportacion.IDComplemento = IDComplemento;
            complementoexportacion.NombreComplemento = NombreComplemento;
            complementoexportacion.URIComplemento = URIComplemento;

            if (CodigoComprador != "")
            {
                complementoexportacion.CodigoComprador = CodigoComprador;
            }

            if (CodigoConsignatarioODestinatario != "")
            {
                complementoexportacion.CodigoConsignatarioODestinatario = CodigoConsignatarioODestinatario;
            }

            if (CodigoExportador != "")
            {
                complementoexportacion.CodigoExportador = CodigoExportador;
            }

            if (DireccionComprador != "")
            {
                complementoexportacion.DireccionComprador = DireccionComprador;
            }

            complementoexportacion.DireccionConsignatarioODestinatario = DireccionConsignatarioODestinatario;
            complementoexportacion.Incoterm = Incoterm;

            if (NombreComprador != "")
            {
                complementoexportacion.NombreComprador = NombreComprador;
            }

            complementoexportacion.NombreConsignatarioODestinatario = NombreConsignatarioODestinatario;

            if (NombreExportador != "")
            {
                complementoexportacion.NombreExportador = NombreExportador;
            }

            if (OtraReferencia != "")
            {
                complementoexportacion.OtraReferencia = OtraReferencia;
            }

            this.documento_fel.complementos.Add(complementoexportacion);
            return retorno;
        }
        /// <summary>
        /// Fills the shared exchange complement and appends that same object. A second call
        /// overwrites its three fields and appends the same reference again.
        /// </summary>
        public bool Complemento_cambiaria(string IDComplemento, string NombreComplemento, string URIComplemento)
        {
            bool retorno = true;
            this.complemento_cambiaria.IDComplemento = IDComplemento;
            this.complemento_cambiaria.NombreComplemento = NombreComplemento;
            this.complemento_cambiaria.URIComplemento = URIComplemento;
            this.documento_fel.complementos.Add(this.complemento_cambiaria);

            return retorno;
        }
        /// <summary>
        /// Appends a special-invoice complement. RetencionISR and TotalMenosRetenciones must parse
        /// as numbers, while RetencionIVA may be empty and is then left unset.
        /// </summary>
        public bool Complemento_especial(string IDComplemento, string NombreComplemento, string URIComplemento, string RetencionISR, string RetencionIVA, string TotalMenosRetenciones)
        {
            bool retorno = true;
            ComplementoFacturaEspecial complementoespecial = new ComplementoFacturaEspecial();

            complementoespecial.IDComplemento = IDComplemento;
            complementoespecial.NombreComplemento = NombreComplemento;
            complementoespecial.URIComplemento = URIComplemento;

            complementoespecial.RetencionISR = Convert.ToDouble(RetencionISR);

            if (RetencionIVA != "")
            {
                complementoespecial.RetencionIVA = Convert.ToDouble(RetencionIVA);
            }

            complementoespecial.TotalMenosRetenciones = Convert.ToDouble(TotalMenosRetenciones);

            this.documento_fel.complementos.Add(complementoespecial);

            return retorno;
        }
        /// <summary>
        /// Appends a notes complement that refers to an origin document.
        /// NumeroAutorizacionDocumentoOrigen is always stored; MotivoAjuste, NumeroDocumentoOrigen,
        /// RegimenAntiguo and SerieDocumentoOrigen are left unset when empty.
        /// </summary>
        public bool Complemento_notas(string IDComplemento, string NombreComplemento, string URIComplemento, string FechaEmisionDocumentoOrigen, string MotivoAjuste, string NumeroAutorizacionDocumentoOrigen, string RegimenAntiguo, string SerieDocumentoOrigen, string NumeroDocumentoOrigen)
        {
            bool retorno = true;

            ComplementoNotas complementonotas = new ComplementoNotas();
            complementonotas.IDComplemento = IDComplemento;
            complementonotas.NombreComplemento = NombreComplemento;
            complementonotas.URIComplemento = URIComplemento;

            DateTime FEM = DateTime.Parse(FechaEmisionDocumentoOrigen);

            // Only the date part is kept: a value parsed with a time of 10:30 is written as
            // yyyy-MM-dd alone.
            complementonotas.FechaEmisionDocumentoOrigen = FEM.ToString("yyyy-MM-dd");


            if (MotivoAjuste != "")
            {
                complementonotas.MotivoAjuste = MotivoAjuste;
            }

            complementonotas.NumeroAutorizacionDocumentoOrigen = NumeroAutorizacionDocumentoOrigen;

            if (NumeroDocumentoOrigen != "")
            {
                complementonotas.NumeroDocumentoOrigen = NumeroDocumentoOrigen;
            }

            if (RegimenAntiguo != "")
            {
                complementonotas.RegimenAntiguo = RegimenAntiguo;
            }

            if (SerieDocumentoOrigen != "")
            {
                complementonotas.SerieDocumentoOrigen = SerieDocumentoOrigen;
            }

            this.documento_fel.complementos.Add(complementonotas);
            return retorno;
        }
        /// <summary>
        /// Converts, signs and posts the collected document, then returns the flat result text with
        /// the keys respuesta, origen, cantidad_errores, descripcion, uuid, serie, numero and a
        /// quoted detalle. The stage that stops the flow sets origen. It reads the NIT from the
        /// issuer block set by Datos_emisor.
        /// </summary>
        public string enviar_peticion_fel(string prefijo, string llave, string identificador, string correo_copia, string alias_pfx, string llave_pfx, bool GeneraTransaccion)
        {
            string resultado = "";

            GenerarXml miXml = new GenerarXml();
            Respuesta datos_XML = miXml.ToXml(this.documento_fel);
            // A single conversion error stops the flow, so nothing is signed or sent.
            if (datos_XML.cantidad_errores >= 1)
            {
                resultado = "respuesta:false, ";
                resultado += "origen:Traduccion de Objecto a XML, ";
                resultado += "cantidad_errores:" + datos_XML.cantidad_errores.ToString() + ", ";
                resultado += "descripcion:XML no generado por error en la entrada de datos., ";
                resultado += "uuid:, ";
                resultado += "serie:, ";
                resultado += "numero:, ";
                resultado += "detalle:\"";
                // detalle joins the conversion errors with a trailing space after each; errors "a"
                // and "b" give detalle:"a b ". The loop indexes errores, so it must hold at least
                // cantidad_errores entries.
                for (int x = 0; x < datos_XML.cantidad_errores; x++)
                {
                    resultado = resultado + datos_XML.errores[x] + " ";
                }
                resultado += "\"";
            }
            else
            {
                // The signer receives es_anulacion N here. Only the signed archivo text it returns
                // goes into the certification request.
                Respuesta firma_realizada = Firma_Xml_Emisor(datos_XML.xml, datos_XML.tipo_operacion, alias_pfx, llave_pfx);
                if (firma_realizada.resultado == true)
                {


                    string peticion_json = "{\n   " +
                                            "\"nit_emisor\":\"" + documento_fel.datos_emisor.NITEmisor + "\",\n   " +
                                            "\"correo_copia\":\"" + correo_copia + "\",\n   " +
                                            "\"xml_dte\":\"" + firma_realizada.xml + "\"\n" +
                                            "}";

                    // The appSettings key url_certificacion overrides the built-in endpoint; an
                    // absent key yields null and the default is used.
                    WebRequest request = WebRequest.Create(ConfigurationManager.AppSettings["url_certificacion"] ?? "https://certificador.feel.com.gt/fel/certificacion/v2/dte");
                    request.Method = "POST";

                    if (GeneraTransaccion)
                    {
                        // Written before the call, so the file exists even if the send throws.
                        // Repeated sends with the same identifier append to the same file.
                        using (StreamWriter outputFile = File.AppendText("C:/FEL/" + identificador + "_PETICION.json"))
                        {
                            outputFile.WriteLine(peticion_json);
                        }
                    }

                    byte[] byteArray = Encoding.UTF8.GetBytes(peticion_json);

                    request.ContentType = "application/json";
                    request.Headers.Add("usuario", prefijo);
                    request.Headers.Add("llave", llave);
                    request.Headers.Add("identificador", identificador);
                    // The length is the UTF-8 byte count, which exceeds the character count when
                    // the body holds characters such as ñ.
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();

                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    // GetResponse throws WebException on an HTTP error status; that exception
                    // escapes, and the clearing at the end is skipped.
                    WebResponse response = request.GetResponse();
                    dataStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream);
                    string responseFromServer = reader.ReadToEnd();
                    reader.Close();
                    dataStream.Close();
                    response.Close();

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var json = serializer.Deserialize<Dictionary<object, object>>(responseFromServer);

                    // A JSON true deserializes to a bool whose ToString is "True", so it matches
                    // here, as does the string "True". Any other value takes the rejection branch.
                    if (json["resultado"].ToString() == "True")
                    {
                        resultado = "respuesta:true, ";
                        resultado = resultado + "origen:" + json["origen"]?.ToString() + ", ";
                        resultado = resultado + "cantidad_errores:" + json["cantidad_errores"]?.ToString() + ", ";
                        resultado = resultado + "descripcion:" + json["descripcion"]?.ToString() + ", ";
                        resultado = resultado + "uuid:" + json["uuid"]?.ToString() + ", ";
                        resultado = resultado + "serie:" + json["serie"]?.ToString() + ", ";
                        resultado = resultado + "numero:" + json["numero"]?.ToString() + ", ";
                        resultado += "detalle:\"";
                        resultado += responseFromServer;
                        resultado += "\"";

                        if (GeneraTransaccion)
                        {
                            // The certificate is decoded from base64 to UTF-8 text before either
                            // file is written. A missing or malformed xml_certificado throws and
                            // leaves no response file.
                            var miCertificado = Convert.FromBase64String(json["xml_certificado"].ToString());
                            var decodificadoCertificado = Encoding.UTF8.GetString(miCertificado);
                            using (StreamWriter outputFile = File.AppendText("C:/FEL/" + identificador + "_XML_CERTIFICADO.xml"))
                            {
                                outputFile.WriteLine(decodificadoCertificado);
                            }

                            using (StreamWriter outputFile = File.AppendText("C:/FEL/" + identificador + "_RESPUESTA.json"))
                            {
                                outputFile.WriteLine(responseFromServer);
                            }
                        }


                    }
                    else
                    {
                        resultado = "respuesta:false, ";
                        resultado = resultado + "origen:" + json["origen"]?.ToString() + ", ";
                        resultado = resultado + "cantidad_errores:" + json["cantidad_errores"]?.ToString() + ", ";
                        resultado = resultado + "descripcion:" + json["descripcion"]?.ToString() + ", ";
                        // A rejection leaves uuid, serie and numero empty; the raw answer stays
                        // available in detalle.
                        resultado += "uuid:, ";
                        resultado += "serie:, ";
                        resultado += "numero:, ";
                        resultado += "detalle:\"";
                        resultado += responseFromServer;
                        resultado += "\"";

                        if (GeneraTransaccion)
                        {
                            using (StreamWriter outputFile = File.AppendText("C:/FEL/" + identificador + "_RESPUESTA.json"))
                            {
                                outputFile.WriteLine(responseFromServer);
                            }
                        }
                    }

                }
                else
                {
                    // A signing failure reports one error with the signer's description, and the
                    // certification endpoint is never contacted.
                    resultado = "respuesta:false, ";
                    resultado += "origen:Firma por parte del Emisor, ";
                    resultado += "cantidad_errores:1, ";
                    resultado = resultado + "descripcion:" + firma_realizada.descripcion + ", ";
                    resultado += "uuid:, ";
                    resultado += "serie:, ";
                    resultado += "numero:, ";
                    resultado += "detalle:\"";
                    resultado += "El documento no ha podido ser firmado por parte del Emisor, por favor revise.";
                    resultado += "\"";
                }

            }

            // This runs on every path that returns, including XML and signing failures, so even a
            // failed attempt empties the instance. Later builder calls then dereference null and
            // throw NullReferenceException. An exception thrown earlier skips this step and leaves
            // the data in place.
            documento_fel = null;
            hash_adendas = null;
            complemento_cambiaria = null;

            return resultado;
        }
        /// <summary>
        /// Adds an installment to the shared exchange complement, keeping only the date part of the
        /// due date; the amount must parse as a number. The complement is linked to the document
        /// only by Complemento_cambiaria, so installments added without that call are not sent.
        /// </summary>
        public bool Abonos_factura_cambiaria(string fecha_vencimiento, int numero_abono, string monto_abono)
        {
            bool retorno = true;

            AbonosFacturaCambiaria abonos_factura_cambiaria = new AbonosFacturaCambiaria();

            DateTime FR = DateTime.Parse(fecha_vencimiento);
            abonos_factura_cambiaria.FechaVencimiento = FR.ToString("yyyy-MM-dd");
            abonos_factura_cambiaria.NumeroAbono = numero_abono;
            abonos_factura_cambiaria.MontoAbono = Convert.ToDouble(monto_abono);

            this.complemento_cambiaria.abono.Add(abonos_factura_cambiaria);
            return retorno;
        }
        /// <summary>
        /// Encodes the UTF-8 bytes of the text: "ab" gives "YWI=", and the two-byte "ñ" gives
        /// "w7E=".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Posts the base64 XML to the signer with es_anulacion set to N and maps the answer into a
        /// Respuesta. On success, xml holds archivo and errores is null. Otherwise xml is empty and
        /// errores holds the description once.
        /// </summary>
        private Respuesta Firma_Xml_Emisor(string xml_a_firmar, string tipo_operacion, string alias_pfx, string llave_pfx)
        {
            Respuesta resultado = new Respuesta();

            string base64_XML = Base64Encode(xml_a_firmar);
            // Base64 text uses only letters, digits, +, / and =, so it needs no JSON escaping
            // inside the quotes.
            string peticion_a_firmar = "{ \n" +
                    "	\"llave\":\"" + llave_pfx + "\", \n" +
                    "	\"archivo\": \"" + base64_XML + "\", \n" +
                    "	\"codigo\": \"N/A\", \n" +
                    "	\"alias\":  \"" + alias_pfx + "\", \n" +
                    "	\"es_anulacion\": \"N\" \n" +
                    "	\n" +
                    "}";

            //Consumo API Firma FEL Emisor START
            WebRequest request = WebRequest.Create(ConfigurationManager.AppSettings["url_firma_emisor"] ?? "https://signer-emisores.feel.com.gt/sign_solicitud_firmas/firma_xml");
            request.Method = "POST";

            byte[] byteArray = Encoding.UTF8.GetBytes(peticion_a_firmar);

            request.ContentType = "application/json";
            request.ContentLength = byteArray.Length;

            Stream dataStream = request.GetRequestStream();

            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse response = request.GetResponse();
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var json = serializer.Deserialize<Dictionary<object, object>>(responseFromServer);



            // Uses the same true test as the sender. A missing descripcion key, or a missing
            // archivo key on success, throws KeyNotFoundException.
            if (json["resultado"].ToString() == "True")
            {
                resultado.resultado = true;
                resultado.cantidad_errores = 0;
                resultado.descripcion = json["descripcion"].ToString();
                resultado.errores = null;
                resultado.xml = json["archivo"].ToString();
            }
            else
            {
                resultado.resultado = false;
                resultado.cantidad_errores = 1;
                resultado.descripcion = json["descripcion"].ToString();

                List<String> errores_field = new List<String>();
                errores_field.Add(json["descripcion"].ToString());

                resultado.errores = errores_field;
                resultado.xml = "";
            }

            return resultado;
        }

        /// <summary>
        /// Stores this complement in its own slot on the document rather than in complementos, so a
        /// second call replaces the first. All four values end up stored as given, including empty
        /// ones.
        /// </summary>
        public bool Complemento_walmart(string WMNumeroVendedor, string WMNumeroOrden, string WMEnviarGLN, string WMFechaOrden)
        {
            bool retorno = true;


            ComplementoWalmart complementowm = new ComplementoWalmart();


            complementowm.WMNumeroVendedor = WMNumeroVendedor;
            complementowm.WMNumeroOrden = WMNumeroOrden;
            complementowm.WMEnviarGLN = WMEnviarGLN;
            complementowm.WMFechaOrden = WMFechaOrden;

            if (WMNumeroVendedor != "")
            {
                complementowm.WMNumeroVendedor = WMNumeroVendedor;
            }

            if (WMNumeroOrden != "")
            {
                complementowm.WMNumeroOrden = WMNumeroOrden;
            }

            if (WMEnviarGLN != "")
            {
                complementowm.WMEnviarGLN = WMEnviarGLN;
            }

            if (WMFechaOrden != "")
            {
                complementowm.WMFechaOrden = WMFechaOrden;
            }


            this.documento_fel.complemento_walmart = complementowm;

            return retorno;
        }
    }
}

/*
 * Turns an invoice object (DocumentoFel) or a cancellation object (AnulacionFel) into FEL XML text
 * built by string concatenation, and reports the outcome in a Respuesta. ToXml picks a branch by
 * the runtime type's short name and escapes text values. It writes optional attributes and
 * elements only when comprobacion_datos_vacios accepts the value, and hands each complement to
 * imprime_complementos, which dispatches on type name in the same way. Once the text is built,
 * ValidacionGeneralDatos checks the source object. Only when that check returns no errors is the
 * string parsed with XDocument and returned re-serialized. firma_xml_emisor is a separate step
 * that posts an XML string to a signing service and reports whether the service answered with a
 * true resultado.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Security;

namespace conectorfelv2
{
    /// <summary>
    /// Holds no fields, so every call works only from its arguments and one instance can be reused
    /// for any number of conversions.
    /// </summary>
    class GenerarXml
    {
        /// <summary>
        /// Always returns a new Respuesta. When transaccion is neither a DocumentoFel nor an
        /// AnulacionFel by short type name, neither branch runs and the Respuesta keeps its default
        /// field values.
        /// </summary>
        public Respuesta ToXml(object transaccion)
        {
            // variables generales
            string xml = "";
            Respuesta respuesta = new Respuesta();
            var tipo = transaccion.GetType();

            if (tipo.Name.ToString() == "DocumentoFel")
            {
                DocumentoFel fel = (DocumentoFel)transaccion;
                
                // Optional attributes follow one pattern. The escaped value becomes a complete
                // name="value" fragment only when comprobacion_datos_vacios with validar_vacio
                // true accepts it, which means it is not null. Otherwise the fragment stays empty
                // and only a blank is left in the tag. An empty string is not null, so it still
                // produces an attribute such as Exp="".
                string exportacion = SecurityElement.Escape(fel.datos_generales.Exportacion);
                string datos_generales_exp = "";
                if (comprobacion_datos_vacios(exportacion, "Exportacion", true))
                {
                    datos_generales_exp = "Exp=\"" + exportacion + "\"";
                }
                string tipo_personeria = SecurityElement.Escape(fel.datos_generales.TipoPersoneria);
                string datos_generales_tpf = "";
                if (comprobacion_datos_vacios(tipo_personeria, "TipoPersoneria", true))
                {
                    datos_generales_tpf = "TipoPersoneria=\"" + tipo_personeria + "\"";
                }
                // NumeroAcceso is a nullable int. When it has no value the boxed argument is null
                // and the attribute is left out; otherwise the number is written as is.
                int? numero_acceso = fel.datos_generales.NumeroAcceso;
                string datos_generales_numero_acceso = "";
                if (comprobacion_datos_vacios(numero_acceso, "NumeroAcceso", true))
                {
                    datos_generales_numero_acceso = "NumeroAcceso=\"" + numero_acceso + "\"";
                }
                // These three values, like the emitter and receiver fields below that have no
                // check, are always written even when blank.
                string datos_generales_fechahoraemision = SecurityElement.Escape(fel.datos_generales.FechaHoraEmision);
                string datos_generales_moneda = SecurityElement.Escape(fel.datos_generales.CodigoMoneda);
                string datos_generales_tipo = SecurityElement.Escape(fel.datos_generales.Tipo);

                string correo_emisor = SecurityElement.Escape(fel.datos_emisor.CorreoEmisor);
                string datos_emisor_correo = "";
                if (comprobacion_datos_vacios(correo_emisor, "CorreoEmisor", true))
                {
                    datos_emisor_correo = "CorreoEmisor=\"" + correo_emisor + "\"";
                }
                
                // CodigoEstablecimiento is an int, so it needs no escaping and is always present
                // in the Emisor tag.
                int datos_emisor_codigo_establecimiento = fel.datos_emisor.CodigoEstablecimiento;
                string datos_emisor_nit_emisor = SecurityElement.Escape(fel.datos_emisor.NITEmisor);
                string datos_emisor_nombre_comercial = SecurityElement.Escape(fel.datos_emisor.NombreComercial);
                string datos_emisor_afiliacion_iva = SecurityElement.Escape(fel.datos_emisor.AfiliacionIVA);
                string datos_emisor_nombre_emisor = SecurityElement.Escape(fel.datos_emisor.NombreEmisor);
                string datos_emisor_direccion = SecurityElement.Escape(fel.datos_emisor.Direccion);
                string datos_emisor_codigo_postal = SecurityElement.Escape(fel.datos_emisor.CodigoPostal);
                string datos_emisor_municipio = SecurityElement.Escape(fel.datos_emisor.Municipio);
                string datos_emisor_departamento = SecurityElement.Escape(fel.datos_emisor.Departamento);
                string datos_emisor_pais = SecurityElement.Escape(fel.datos_emisor.Pais);


                // The receiver's mail and TipoEspecial are the only optional receiver attributes.
                // IDReceptor and NombreReceptor are always written.
                string correo_receptor = SecurityElement.Escape(fel.datos_receptor.CorreoReceptor);
                string datos_receptor_correo = "";
                if (comprobacion_datos_vacios(correo_receptor, "CorreoReceptor", true))
                {
                    datos_receptor_correo = "CorreoReceptor=\"" + correo_receptor + "\"";
                }
                
                string tipo_especial = SecurityElement.Escape(fel.datos_receptor.TipoEspecial);
                string datos_receptor_tipo_especial = "";
                if (comprobacion_datos_vacios(tipo_especial, "TipoEspecial", true))
                    {
                        datos_receptor_tipo_especial = "TipoEspecial=\"" + tipo_especial + "\"";
                    }

                string datos_receptor_id_receptor = SecurityElement.Escape(fel.datos_receptor.IDReceptor);
                
                string datos_receptor_nombre_receptor = SecurityElement.Escape(fel.datos_receptor.NombreReceptor);
                
                string datos_receptor_direccion = SecurityElement.Escape(fel.datos_receptor.Direccion);
                
                string datos_receptor_codigo_postal = SecurityElement.Escape(fel.datos_receptor.CodigoPostal);
                
                string datos_receptor_municipio = SecurityElement.Escape(fel.datos_receptor.Municipio);
                
                string datos_receptor_departamento = SecurityElement.Escape(fel.datos_receptor.Departamento);
                
                string datos_receptor_pais = SecurityElement.Escape(fel.datos_receptor.Pais);

                // The grand total is read here but written only later, inside Totales, after the
                // item list and the tax summary.
                double Gran_total = fel.totales.GranTotal;

                // The document is appended in a fixed order inside DatosEmision: DatosGenerales,
                // Emisor, Receptor, Frases, Items, Totales, Complementos. Each repeating section
                // writes its wrapper element only when its list has entries, so an empty list
                // leaves out the wrapper as well.
                try
                {
                    // The namespaces, the version and the ID attributes of this header are fixed
                    // literals. The optional DatosGenerales fragments are joined with single
                    // spaces, so absent ones leave extra blanks, which XML allows between
                    // attributes.
                    xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                          "<dte:GTDocumento xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:dte=\"http://www.sat.gob.gt/dte/fel/0.2.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"0.1\" xsi:schemaLocation=\"http://www.sat.gob.gt/dte/fel/0.2.0\">\n" +
                          "  <dte:SAT ClaseDocumento=\"dte\">\n" +
                          "    <dte:DTE ID=\"DatosCertificados\">\n" +
                          "      <dte:DatosEmision ID=\"DatosEmision\">\n" +
                          "        <dte:DatosGenerales " +
                                    "FechaHoraEmision=\"" + datos_generales_fechahoraemision + "\" " +
                                    datos_generales_exp + " " +
                                    datos_generales_tpf + " " +
                                    datos_generales_numero_acceso + " " +
                                    "CodigoMoneda=\"" + datos_generales_moneda + "\" " +
                                    "Tipo=\"" + datos_generales_tipo + "\"/>\n" +
                          "        <dte:Emisor " + datos_emisor_correo +
                                    " CodigoEstablecimiento=\"" + datos_emisor_codigo_establecimiento + "\" " +
                                    "NITEmisor=\"" + datos_emisor_nit_emisor + "\" " +
                                    "NombreComercial=\"" + datos_emisor_nombre_comercial + "\" " +
                                    "AfiliacionIVA=\"" + datos_emisor_afiliacion_iva + "\" " +
                                    "NombreEmisor=\"" + datos_emisor_nombre_emisor + "\">\n" +
                          "          <dte:DireccionEmisor>\n" +
                          "            <dte:Direccion>" + datos_emisor_direccion + "</dte:Direccion>\n" +
                          "            <dte:CodigoPostal>" + datos_emisor_codigo_postal + "</dte:CodigoPostal>\n" +
                          "            <dte:Municipio>" + datos_emisor_municipio + "</dte:Municipio>\n" +
                          "            <dte:Departamento>" + datos_emisor_departamento + "</dte:Departamento>\n" +
                          "            <dte:Pais>" + datos_emisor_pais + "</dte:Pais>\n" +
                          "          </dte:DireccionEmisor>\n" +
                          "        </dte:Emisor>\n" +
                          "        <dte:Receptor IDReceptor=\"" + datos_receptor_id_receptor + "\" " + datos_receptor_correo + " " + datos_receptor_tipo_especial + " NombreReceptor=\"" + datos_receptor_nombre_receptor + "\">\n" +
                          "          <dte:DireccionReceptor>\n" +
                          "            <dte:Direccion>" + datos_receptor_direccion + "</dte:Direccion>\n" +
                          "            <dte:CodigoPostal>" + datos_receptor_codigo_postal + "</dte:CodigoPostal>\n" +
                          "            <dte:Municipio>" + datos_receptor_municipio + "</dte:Municipio>\n" +
                          "            <dte:Departamento>" + datos_receptor_departamento + "</dte:Departamento>\n" +
                          "            <dte:Pais>" + datos_receptor_pais + "</dte:Pais>\n" +
                          "          </dte:DireccionReceptor>\n" +
                          "        </dte:Receptor>\n";

                    // FRASES
                    int cantidad_frases = fel.frases.Select(c => c).Count();
                    // fel.frases must not be null, because Select throws on a null source. With
                    // zero entries no Frases element is written.
                    if (cantidad_frases != 0)
                    {
                        xml = xml + "<dte:Frases>";
                        for (int i = 0; i < fel.frases.Select(c => c).Count(); i++)
                        {
                            // NumeroResolucion and FechaResolucion become attributes only when
                            // non-null. CodigoEscenario and TipoFrase go through EscaparXml, so a
                            // null there yields an empty attribute value rather than an exception.
                            string frases_nr = SecurityElement.Escape(fel.frases[i].NumeroResolucion);
                            string frases_fr = SecurityElement.Escape(fel.frases[i].FechaResolucion);
                            string frase_fr_cadena = "";
                            string frase_nr_cadena = "";
                            if (comprobacion_datos_vacios(frases_nr, "NumeroResolucion", true))
                            {
                                frase_nr_cadena=" NumeroResolucion=\"" + frases_nr + "\" ";
                            }
                            if (comprobacion_datos_vacios(frases_fr, "FechaResolucion", true))
                            {
                                frase_fr_cadena=" FechaResolucion=\"" + frases_fr + "\" ";
                            }

                            xml = xml + "<dte:Frase CodigoEscenario=\"" + EscaparXml(fel.frases[i].CodigoEscenario) + "\" " +
                                        "TipoFrase=\"" + EscaparXml(fel.frases[i].TipoFrase) + "\" "+frase_nr_cadena+" " +frase_fr_cadena+" "+"></dte:Frase>";
                        }
                        xml = xml + "</dte:Frases>";
                    }

                    //ITEMS
                    int cantidad_items = fel.items.Select(c => c).Count();
                    if (cantidad_items != 0)
                    {
                        xml = xml + "<dte:Items>";
                        for (int i = 0; i < fel.items.Select(c => c).Count(); i++)
                        {
                            string items_descuento = "";
                            
                            // Descuento is a non-nullable double, so its boxed value is never null
                            // and the check always passes. An item with no discount therefore
                            // still gets <dte:Descuento>0.00</dte:Descuento>.
                            if (comprobacion_datos_vacios(fel.items[i].Descuento, "Descuento", false))
                            {
                                // The format "0.00########" keeps at least two and at most ten
                                // decimals. For example, 5 becomes 5.00, 2.5 becomes 2.50 and
                                // 1.23456 stays 1.23456.
                                items_descuento = "<dte:Descuento>" + fel.items[i].Descuento.ToString("0.00########") + "</dte:Descuento>\n";
                            }
                            string items_unidad_medida = "";
                            // UnidadMedida is optional and placed between Cantidad and
                            // Descripcion. It is escaped inside the element because it is element
                            // text.
                            if (comprobacion_datos_vacios(fel.items[i].UnidadMedida, "UnidadMedida", true))
                            {
                                items_unidad_medida = "<dte:UnidadMedida>" + SecurityElement.Escape(fel.items[i].UnidadMedida) + "</dte:UnidadMedida>\n";
                            }
                            // Child order per item is Cantidad, UnidadMedida, Descripcion,
                            // PrecioUnitario, Precio, Descuento, Impuestos, Total. NumeroLinea is
                            // written exactly as given; nothing here renumbers items or checks
                            // their sequence.
                            xml = xml + "          <dte:Item NumeroLinea=\"" + fel.items[i].NumeroLinea + "\" BienOServicio=\"" + SecurityElement.Escape(fel.items[i].BienOServicio) + "\">\n" +
                            "            <dte:Cantidad>" + fel.items[i].Cantidad.ToString("0.00########") + "</dte:Cantidad>\n" +
                            items_unidad_medida +
                            "            <dte:Descripcion>" + SecurityElement.Escape(fel.items[i].Descripcion) + "</dte:Descripcion>\n" +
                            "            <dte:PrecioUnitario>" + fel.items[i].PrecioUnitario.ToString("0.00########") + "</dte:PrecioUnitario>\n" +
                            "            <dte:Precio>" + fel.items[i].Precio.ToString("0.00########") + "</dte:Precio>\n" +
                            items_descuento;

                            // Items starts impuestos_detalle as an empty list, so an item that was
                            // never given taxes skips the Impuestos element.
                            int cantidad_impuestos_detalle = fel.items[i].impuestos_detalle.Select(c => c).Count();
                            if (cantidad_impuestos_detalle != 0)
                            {
                                xml = xml + "<dte:Impuestos>";
                                for (int j=0;j<fel.items[i].impuestos_detalle.Select(c => c).Count();j++)
                                {
                                    string impuestos_detalle_cug = "";
                                    if(comprobacion_datos_vacios(fel.items[i].impuestos_detalle[j].CantidadUnidadesGravables, "CantidadUnidadesGravables", true))
                                    {
                                        double cantidad_unidades_gravables = Convert.ToDouble(fel.items[i].impuestos_detalle[j].CantidadUnidadesGravables);
                                        impuestos_detalle_cug = "<dte:CantidadUnidadesGravables>" + cantidad_unidades_gravables.ToString("0.00########") + "</dte:CantidadUnidadesGravables>\n";
                                    }

                                    string impuestos_detalle_mg = "";
                                    if (comprobacion_datos_vacios(fel.items[i].impuestos_detalle[j].MontoGravable, "MontoGravable", true))
                                    {
                                        double monto_gravable = Convert.ToDouble(fel.items[i].impuestos_detalle[j].MontoGravable);
                                        impuestos_detalle_mg = "<dte:MontoGravable>" + monto_gravable.ToString("0.00########") + "</dte:MontoGravable>\n";
                                    }
                                    // MontoGravable is emitted before CantidadUnidadesGravables
                                    // even though they are prepared in the opposite order.
                                    // CodigoUnidadGravable is an int and is written unformatted.
                                    xml = xml + "              <dte:Impuesto>\n"+
                                    "                <dte:NombreCorto>" + SecurityElement.Escape(fel.items[i].impuestos_detalle[j].NombreCorto) + "</dte:NombreCorto>\n" +
                                    "                <dte:CodigoUnidadGravable>" + fel.items[i].impuestos_detalle[j].CodigoUnidadGravable + "</dte:CodigoUnidadGravable>\n" +
                                    impuestos_detalle_mg +
                                    impuestos_detalle_cug +
                                    "                <dte:MontoImpuesto>" + fel.items[i].impuestos_detalle[j].MontoImpuesto.ToString("0.00########") + "</dte:MontoImpuesto>\n" +
                                    "              </dte:Impuesto>\n";
                                }
                                xml = xml + "</dte:Impuestos>";
                            }
                            // Total comes after the optional Impuestos block and closes the item.
                            xml = xml + "            <dte:Total>" + fel.items[i].Total.ToString("0.00########") + "</dte:Total>\n" +
                            "          </dte:Item>\n";
                        }
                        xml = xml + "</dte:Items>";
                    }

                    // Totales is always written, even when there are no items or tax summaries,
                    // because it carries GranTotal.
                    xml = xml + "        <dte:Totales>\n";

                    //IMPUESTOS RESUMEN
                    int cantidad_impuestos_resumen = fel.impuestos_resumen.Select(c => c).Count();
                    // Each summary entry becomes a self-closing TotalImpuesto with the short name
                    // and the amount as attributes, inside one TotalImpuestos wrapper.
                    if (cantidad_impuestos_resumen != 0)
                    {
                        xml = xml + "<dte:TotalImpuestos>";
                        for (int i = 0; i < fel.impuestos_resumen.Select(c => c).Count(); i++)
                        {
                            xml = xml + "<dte:TotalImpuesto NombreCorto=\"" + SecurityElement.Escape(fel.impuestos_resumen[i].NombreCorto) + "\" " +
                                        "TotalMontoImpuesto=\"" + fel.impuestos_resumen[i].TotalMontoImpuesto.ToString("0.00########") + "\"/>";
                        }
                        xml = xml + "</dte:TotalImpuestos>";
                    }

                    // GranTotal uses the same decimal format, so 1120 is written as 1120.00.
                    xml = xml + "\t\t<dte:GranTotal>" + Gran_total.ToString("0.00########") + "</dte:GranTotal>\n" +
                                "        </dte:Totales>\n";

                    // COMPLEMENTOS
                    int cantidad_Complementos= fel.complementos.Select(c => c).Count();
                    // Every entry must be non-null, because imprime_complementos calls GetType on
                    // it. An entry of an unrecognized type renders as an empty string, which can
                    // leave the Complementos wrapper empty.
                    if (cantidad_Complementos != 0)
                    {
                        xml = xml + "<dte:Complementos>";
                        for (int i = 0; i <cantidad_Complementos; i++)
                        {   
                            xml = xml + this.imprime_complementos(fel.complementos[i],i);
                        }
                        xml = xml + "</dte:Complementos>";
                    }
                    
                    // DatosEmision and DTE are closed here, so the Adenda block that follows sits
                    // inside dte:SAT but outside the DTE element.
                    xml = xml + "      </dte:DatosEmision>\n" +
                          "    </dte:DTE>\n";

                    
                    // The block appears only when there are adendas or a Walmart section, which
                    // is written inside it.
                    int cantidad_adendas = fel.adendas.Select(c => c).Count();
                    if (cantidad_adendas != 0 || fel.complemento_walmart != null)
                    {   
                        xml = xml + " <dte:Adenda>\n";
                        // This section uses fixed, unprefixed element names. Each of its four
                        // values passes through EscaparXml, so a null becomes an empty element.
                        if (fel.complemento_walmart!=null)
                        {
                            xml = xml + "           <Walmart>\n\t\t\t\t" +
                            "<WMNumeroVendedor>" + EscaparXml(fel.complemento_walmart.WMNumeroVendedor) + "</WMNumeroVendedor>\n" +
                            "\t\t\t\t<WMNumeroOrden>" + EscaparXml(fel.complemento_walmart.WMNumeroOrden) + "</WMNumeroOrden>\n" +
                            "\t\t\t\t<WMEnviarGLN>" + EscaparXml(fel.complemento_walmart.WMEnviarGLN) + "</WMEnviarGLN>\n" +
                            "\t\t\t\t<WMFechaOrden>" + EscaparXml(fel.complemento_walmart.WMFechaOrden) + "</WMFechaOrden>\n" +
                            "\t\t\t</Walmart>";
                        }

                        // Each adenda entry holds a dictionary whose keys become element names
                        // after XmlConvert.EncodeName replaces characters not allowed in names.
                        // For example, the key "Orden Compra" becomes <Orden_x0020_Compra>. Values
                        // are escaped as text, and elements follow the dictionary's enumeration
                        // order.
                        for(int i=0; i < cantidad_adendas;i++)
                        {
                           foreach(string llave in fel.adendas[i].adenda.Keys)
                           {
                                string nombre_adenda = XmlConvert.EncodeName(llave);
                                xml = xml + "<"+nombre_adenda+">"+EscaparXml(fel.adendas[i].adenda[llave])+"</" + nombre_adenda + ">\n";
                           }
                        }
                        xml = xml + " </dte:Adenda>";
                    }
                  xml = xml + "  </dte:SAT>\n" +
                                "</dte:GTDocumento>";
                }
                catch(Exception ex)
                {
                    // If building the string fails, the error is returned at once, so the
                    // partial xml string is never validated or parsed.
                    respuesta.resultado = false;
                    respuesta.cantidad_errores = 1;
                    respuesta.descripcion = "Ocurrio un error inesperado " + ex.Message;
                    // One empty string is added to errores, so the list has one entry to match
                    // cantidad_errores 1. The actual message is carried only in descripcion.
                    respuesta.errores.Add("");
                    respuesta.xml = "";
                    respuesta.tipo_operacion = "CERTIFICACION";
                    return respuesta;
                }
                
                // Validation checks the source object, not the generated string, and runs only
                // after the string is built. Any error discards the XML, and the validator's list
                // becomes errores.
                ValidacionGeneralDatos validacion = new ValidacionGeneralDatos();
                List<string> resultado_validacion = validacion.ValidarDatos(fel);
                int cantidad_errores_validacion = resultado_validacion.Select(c => c).Count();

                if (cantidad_errores_validacion>=1)
                {
                    respuesta.resultado = false;
                    respuesta.cantidad_errores = cantidad_errores_validacion;
                    respuesta.descripcion = "Error de Validacion de Integridad de Datos.";
                    respuesta.errores = resultado_validacion;
                    respuesta.xml = "";
                    respuesta.tipo_operacion = "CERTIFICACION";
                }
                else
                {
                    // XDocument.Parse is outside the try block, so malformed text raises an
                    // exception to the caller instead of producing a failed Respuesta. ToString
                    // re-indents the document and drops the XML declaration written at the start.
                    XDocument converXml = XDocument.Parse(xml);

                    respuesta.resultado = true;
                    respuesta.cantidad_errores = 0;
                    respuesta.descripcion = "XML Generado Correctamente.";
                    // On success errores is null, as in the cancellation branch.
                    respuesta.errores = null;
                    respuesta.xml = converXml.ToString();
                    respuesta.tipo_operacion = "CERTIFICACION";
                }
            }//IF DOCUMENTO FEL..

            
            // anulacion xml
            if (tipo.Name.ToString() == "AnulacionFel")
            {
                // The cancellation uses the 0.1.0 namespace and a single self-closing
                // DatosGenerales element. All six values are attributes, each is escaped, and none
                // is optional.
                AnulacionFel anulacion = (AnulacionFel)transaccion;
                

                string xml_anulacion = "";
                try
                {
                    string anulacion_fecha_hora_anulacion = SecurityElement.Escape(anulacion.FechaHoraAnulacion);
                    string anulacion_nit_emisor = SecurityElement.Escape(anulacion.NITEmisor);
                    string anulacion_fecha_emision_documento_anular = SecurityElement.Escape(anulacion.FechaEmisionDocumentoAnular);
                    string anulacion_id_receptor = SecurityElement.Escape(anulacion.IDReceptor);
                    string anulacion_numero_documento_a_anular = SecurityElement.Escape(anulacion.NumeroDocumentoAAnular);
                    string anulacion_motivo_anulacion = SecurityElement.Escape(anulacion.MotivoAnulacion);

                    xml_anulacion = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                                    "<dte:GTAnulacionDocumento xmlns:n1=\"http://www.altova.com/samplexml/other-namespace\" xmlns:dte=\"http://www.sat.gob.gt/dte/fel/0.1.0\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"0.1\" xsi:schemaLocation=\"http://www.sat.gob.gt/dte/fel/0.1.0 C:\\Users\\User\\Desktop\\FEL\\Esquemas\\GT_AnulacionDocumento-0.1.0.xsd\">\n" +
                                    "\t<dte:SAT>\n" +
                                    "\t\t<dte:AnulacionDTE ID=\"DatosCertificados\">\n" +
                                    "\t\t\t<dte:DatosGenerales FechaHoraAnulacion=\"" + anulacion_fecha_hora_anulacion + "\" ID=\"DatosAnulacion\" NITEmisor=\"" + anulacion_nit_emisor + "\" FechaEmisionDocumentoAnular=\"" + anulacion_fecha_emision_documento_anular + "\" IDReceptor=\"" + anulacion_id_receptor + "\" NumeroDocumentoAAnular=\"" + anulacion_numero_documento_a_anular + "\" MotivoAnulacion=\"" + anulacion_motivo_anulacion + "\"/>\n" +
                                    "\t\t</dte:AnulacionDTE>\n" +
                                    "\t</dte:SAT>\n" +
                                    "</dte:GTAnulacionDocumento>";

                }
                catch (Exception ex)
                {
                    // Unlike the document branch, this catch does not return. The validation step
                    // below still runs, and its outcome replaces these fields.
                    respuesta.resultado = false;
                    respuesta.cantidad_errores = 1;
                    respuesta.descripcion = "Ocurrio un error inesperado " + ex.Message;
                    respuesta.errores.Add("");
                    respuesta.xml = "";
                    respuesta.tipo_operacion = "ANULACION";
                }

                // The same ValidarDatos method name is used here with an AnulacionFel argument.
                // The rules are the same as above: errors discard the XML, and a clean result
                // parses and re-serializes it.
                ValidacionGeneralDatos validacion = new ValidacionGeneralDatos();
                List<string> resultado_validacion = validacion.ValidarDatos(anulacion);
                int cantidad_errores_validacion = resultado_validacion.Select(c => c).Count();

                if (cantidad_errores_validacion >= 1)
                {
                    respuesta.resultado = false;
                    respuesta.cantidad_errores = cantidad_errores_validacion;
                    respuesta.descripcion = "Error de Validacion de Integridad de Datos.";
                    respuesta.errores = resultado_validacion;
                    respuesta.xml = "";
                    respuesta.tipo_operacion = "ANULACION";
                }
                else
                {
                    XDocument converXml = XDocument.Parse(xml_anulacion);
                    respuesta.resultado = true;
                    respuesta.cantidad_errores = 0;
                    respuesta.descripcion = "XML Generado Correctamente.";
                    respuesta.errores = null;
                    respuesta.xml = converXml.ToString();
                    respuesta.tipo_operacion = "ANULACION";
                }
            }
            // For an unmatched type this returns the untouched Respuesta built at the start.
            return respuesta;
        }
        

        /// <summary>
        /// Pretty-prints the XML without a declaration and POSTs it, labelled as application/json,
        /// to the signing endpoint. It returns true when the service answers resultado true; the
        /// summary string it builds is not returned.
        /// </summary>
        public bool firma_xml_emisor(string xml_a_firmar)
        {
            bool resultado = false;
            string resultado_string = "";
            StringBuilder sb = new StringBuilder();
            // XElement.Parse reads the root element without the declaration. Saving through an
            // XmlWriter with OmitXmlDeclaration and Indent yields indented text with no <?xml?>
            // line, and that text, not the input, is what gets posted.
            XElement x = XElement.Parse(xml_a_firmar);
            XmlWriterSettings settings = new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true };
            using (XmlWriter xw = XmlWriter.Create(sb, settings))
            x.Save(xw);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://signer-emisores.example/sign_solicitud_firmas/firma_xml");
            request.Method = "POST";
            string postData = sb.ToString();
            // ContentLength comes from the UTF-8 byte count, not the character count. A name
            // containing ñ, which takes two bytes, is therefore measured correctly.
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/json";
            request.ContentLength = byteArray.Length;
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            // GetResponse throws a WebException for HTTP error statuses. Such errors are not
            // caught here and reach the caller.
            WebResponse response = request.GetResponse();
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // The reply is parsed as a JSON object. JavaScriptSerializer turns a JSON true into a
            // boxed bool whose ToString is "True", hence that capitalisation in the comparison. A
            // reply without a resultado key makes the indexer throw.
            Dictionary<object, object> xmlFirmado = serializer.Deserialize<Dictionary<object, object>>(responseFromServer);
            
            if (xmlFirmado["resultado"].ToString()=="True")
            {
                resultado = true;
                resultado_string = "respuesta:true, ";
                resultado_string = resultado_string + "origen:" + xmlFirmado["origen"] + ", ";
                resultado_string = resultado_string + "cantidad_errores:" + xmlFirmado["cantidad_errores"] + ", ";
                resultado_string = resultado_string + "descripcion:" + xmlFirmado["descripcion"] + ", ";
                resultado_string = resultado_string + "uuid:" + xmlFirmado["uuid"] + ", ";
                resultado_string = resultado_string + "serie:" + xmlFirmado["serie"] + ", ";
                resultado_string = resultado_string + "numero:" + xmlFirmado["numero"] + ", ";
                resultado_string = resultado_string + "detalle:\"";
                resultado_string = resultado_string + responseFromServer;
                resultado_string = resultado_string + "\"";
            }
            // Any resultado other than a JSON true, including false or a string, leaves the return
            // value false.
            return resultado;
        }

        /// <summary>
        /// Takes any object so that non-string fields can be escaped too. Null yields null, which
        /// string concatenation treats as empty, so callers write an empty value instead of
        /// failing.
        /// </summary>
        private static string EscaparXml(object valor)
        {
            return valor == null ? null : SecurityElement.Escape(Convert.ToString(valor));
        }

        /// <summary>
        /// Returns true whenever campo is not null. With validar_vacio true it is a plain null
        /// check: null gives false. With validar_vacio false it returns true for every input. An
        /// empty string counts as present, so ("", name, true) gives true.
        /// </summary>
        public bool comprobacion_datos_vacios(Object campo, string nombre_campo,bool validar_vacio)
        {
            bool resultado = false;
            if (campo != null)
            {
                resultado = true;
            }
            else
            {   
                if (validar_vacio == false)
                {
                    // Here campo is null, so the cast string is null and IsNullOrEmpty is always
                    // true in this branch.
                    if (string.IsNullOrEmpty((string)campo))
                    {
                        resultado = true;
                    }
                }
            }
            return resultado;    
        }

        /// <summary>
        /// Returns the complete dte:Complemento element for the four type names handled below, and
        /// an empty string for any other type. Each case escapes the shared URIComplemento,
        /// IDComplemento and NombreComplemento attributes. Each case also declares its own
        /// namespace prefix on its inner root so the fragment still parses inside the document.
        /// </summary>
        public string imprime_complementos(Object complemento,int posicion)
        {
            Type tipocomplemento = complemento.GetType();
            string tipo_complemento = tipocomplemento.Name.ToString();
            string complemento_s = "";
            string URIComplemento = "";
            string IDComplemento = "";
            string NombreComplemento = "";
            switch (tipo_complemento)
            {
                case "ComplementoExportacion":
                    ComplementoExportacion comple_exp = (ComplementoExportacion)complemento;
                    URIComplemento = SecurityElement.Escape(comple_exp.URIComplemento);
                    IDComplemento = SecurityElement.Escape(comple_exp.IDComplemento);
                    NombreComplemento = SecurityElement.Escape(comple_exp.NombreComplemento);

                    // The consignee name, the consignee address and the Incoterm are always
                    // written. The seven fields checked below become elements only when non-null.
                    string complemento_exp_cob = SecurityElement.Escape(comple_exp.DireccionConsignatarioODestinatario);
                    string complemento_exp_incoter = SecurityElement.Escape(comple_exp.Incoterm);
                    string complemento_exp_noms = SecurityElement.Escape(comple_exp.NombreConsignatarioODestinatario);

                    string complemento_exp_cc = "";
                    if (comprobacion_datos_vacios(comple_exp.CodigoComprador, "CodigoComprador", true))
                    {
                        complemento_exp_cc = "<cex:CodigoComprador>"+ EscaparXml(comple_exp.CodigoComprador) + "</cex:CodigoComprador>\n";
                    }
                    string complemento_exp_ccd = "";
                    if (comprobacion_datos_vacios(comple_exp.CodigoConsignatarioODestinatario, "CodigoConsignatarioODestinatario", true))
                    {
                        complemento_exp_ccd = "<cex:CodigoConsignatarioODestinatario>"+ EscaparXml(comple_exp.CodigoConsignatarioODestinatario)+ "</cex:CodigoConsignatarioODestinatario>\n";
                    }
                    string complemento_exp_ce = "";
                    if (comprobacion_datos_vacios(comple_exp.CodigoExportador, "CodigoExportador", true))
                    {
                        complemento_exp_ce = "<cex:CodigoExportador>"+ EscaparXml(comple_exp.CodigoExportador) + "</cex:CodigoExportador>\n";
                    }
                    string complemento_exp_dc = "";
                    if (comprobacion_datos_vacios(comple_exp.DireccionComprador, "DireccionComprador", true))
                    {
                        complemento_exp_dc = "<cex:DireccionComprador>" + EscaparXml(comple_exp.DireccionComprador) + "</cex:DireccionComprador>\n";
                    }
                    string complemento_exp_or = "";
                    if (comprobacion_datos_vacios(comple_exp.OtraReferencia, "OtraReferencia", true))
                    {
                        complemento_exp_or = "<cex:OtraReferencia>"+ EscaparXml(comple_exp.OtraReferencia)+ "</cex:OtraReferencia>\n";
                    }
                    string complemento_exp_nc = "";
                    if (comprobacion_datos_vacios(comple_exp.NombreComprador, "NombreComprador", true))
                    {
                        complemento_exp_nc = "<cex:NombreComprador>"+ EscaparXml(comple_exp.NombreComprador) + "</cex:NombreComprador>\n";
                    }
                    string complemento_exp_ne = "";
                    if (comprobacion_datos_vacios(comple_exp.NombreExportador, "NombreExportador", true))
                    {
                        complemento_exp_ne = "<cex:NombreExportador>"+ EscaparXml(comple_exp.NombreExportador) + "</cex:NombreExportador>\n";
                    }

                    // Child order is fixed: consignee name and address, then the optional
                    // consignee code, buyer name, buyer address, buyer code and other reference,
                    // then INCOTERM, then the optional exporter name and code.
                    string complement_exp=
                        "  <dte:Complemento IDComplemento=\"" + IDComplemento + "\" NombreComplemento=\"" + NombreComplemento + "\" URIComplemento=\"" + URIComplemento + "\">\n" +
                        "                <cex:Exportacion xmlns:cex=\"http://www.sat.gob.gt/face2/ComplementoExportaciones/0.1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1\" xsi:schemaLocation=\"http://www.sat.gob.gt/face2/ComplementoExportaciones/0.1.0 C:\\Users\\User\\Desktop\\FEL\\Esquemas\\GT_Complemento_Exportaciones-0.1.0.xsd\">\n" +
                        "\t<cex:NombreConsignatarioODestinatario>" + complemento_exp_noms + "</cex:NombreConsignatarioODestinatario>\n" +
                        "\t<cex:DireccionConsignatarioODestinatario>" + complemento_exp_cob + "</cex:DireccionConsignatarioODestinatario>\n" +
                        complemento_exp_ccd+
                        complemento_exp_nc+
                        complemento_exp_dc+
                        complemento_exp_cc+
                        complemento_exp_or+

                        "\t<cex:INCOTERM>" + complemento_exp_incoter + "</cex:INCOTERM>\n" +
                        complemento_exp_ne+
                        complemento_exp_ce+
                        "</cex:Exportacion>\n" +

                        "\n\t\t\t                \n" +



                        "                </dte:Complemento>";
                    complemento_s = complement_exp;
                    break;
                case "ComplementoCambiaria":

                    ComplementoCambiaria comple_camb = (ComplementoCambiaria)complemento;
                    URIComplemento = SecurityElement.Escape(comple_camb.URIComplemento);
                    IDComplemento = SecurityElement.Escape(comple_camb.IDComplemento);
                    NombreComplemento = SecurityElement.Escape(comple_camb.NombreComplemento);
                    string complement_cambiaria =" \t<dte:Complemento IDComplemento=\"" + IDComplemento + "\" NombreComplemento=\"" + NombreComplemento + "\" URIComplemento=\"" + URIComplemento + "\">\n"+
                    "\t<cfc:AbonosFacturaCambiaria xmlns:cfc=\"http://www.sat.gob.gt/dte/fel/CompCambiaria/0.1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1\" xsi:schemaLocation=\"http://www.sat.gob.gt/dte/fel/CompCambiaria/0.1.0 C:\\Users\\Desktop\\SAT_FEL_FINAL_V1\\Esquemas\\GT_Complemento_Cambiaria-0.1.0.xsd\">\n";
                    // Each abono becomes a cfc:Abono with its number, due date and formatted
                    // amount, in that order. With no abonos, AbonosFacturaCambiaria is written
                    // empty.
                    int cantidad_abonos = comple_camb.abono.Select(c => c).Count();
                    if (cantidad_abonos != 0)
                    {
                        for(int i=0; i < comple_camb.abono.Select(c => c).Count();i++)
                        {
                            complement_cambiaria= complement_cambiaria+
                                "<cfc:Abono>\n"+
                                "<cfc:NumeroAbono>"+EscaparXml(comple_camb.abono[i].NumeroAbono) +"</cfc:NumeroAbono>\n"+
                                "<cfc:FechaVencimiento>"+ EscaparXml(comple_camb.abono[i].FechaVencimiento) + "</cfc:FechaVencimiento>\n" +
                                "<cfc:MontoAbono>" + comple_camb.abono[i].MontoAbono.ToString("0.00########") + "</cfc:MontoAbono>" +
                                "</cfc:Abono>";
                        }
                    }
                    complement_cambiaria = complement_cambiaria+"\t</cfc:AbonosFacturaCambiaria>\n\t</dte:Complemento>";
                    complemento_s = complement_cambiaria;
                    break;
                case "ComplementoFacturaEspecial":
                    ComplementoFacturaEspecial comple_fact_esp = (ComplementoFacturaEspecial)complemento;

                    URIComplemento = SecurityElement.Escape(comple_fact_esp.URIComplemento);
                    IDComplemento = SecurityElement.Escape(comple_fact_esp.IDComplemento);
                    NombreComplemento = SecurityElement.Escape(comple_fact_esp.NombreComplemento);
                    string complement_fact_esp = "";
                    double? fact_esp_retencion_isr = comple_fact_esp.RetencionISR;

                    
                    string fact_esp_retencion_iva = "";
                    if(comprobacion_datos_vacios(comple_fact_esp.RetencionIVA, "RetencionIVA", true))
                    {
                        double numericoretencion = Convert.ToDouble(comple_fact_esp.RetencionIVA);
                        fact_esp_retencion_iva = "<cfe:RetencionIVA>"+ numericoretencion.ToString("0.00########") + "</cfe:RetencionIVA>\n";
                    }

                    double? fact_esp_retencion_mtotal = comple_fact_esp.TotalMenosRetenciones;
                    
                    // The cfe element declares both the cfe and xsi prefixes itself, since nothing
                    // around the complement declares them.
                    complement_fact_esp = "<dte:Complemento IDComplemento=\"" + IDComplemento + "\" NombreComplemento=\"" + NombreComplemento + "\" URIComplemento=\"" + URIComplemento + "\">\n" +
                        "               <cfe:RetencionesFacturaEspecial Version=\"1\" xsi:schemaLocation=\"http://www.sat.gob.gt/face2/ComplementoFacturaEspecial/0.1.0 C:\\Users\\User\\Desktop\\FEL\\Esquemas\\GT_Complemento_Fac_Especial-0.1.0.xsd\" xmlns:cfe=\"http://www.sat.gob.gt/face2/ComplementoFacturaEspecial/0.1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\n" +
                        "\t<cfe:RetencionISR>" + Convert.ToDouble(fact_esp_retencion_isr).ToString("0.00########") + "</cfe:RetencionISR>\n" +
                        fact_esp_retencion_iva +
                        "\t<cfe:TotalMenosRetenciones>"+ Convert.ToDouble(fact_esp_retencion_mtotal).ToString("0.00########") + "</cfe:TotalMenosRetenciones>\n" +
                        "</cfe:RetencionesFacturaEspecial>\n\n" +

                        "                </dte:Complemento>";

                    complemento_s = complement_fact_esp;
                    break;

                case "ComplementoNotas":
                    ComplementoNotas comple_nota = (ComplementoNotas)complemento;

                    URIComplemento = SecurityElement.Escape(comple_nota.URIComplemento);
                    IDComplemento = SecurityElement.Escape(comple_nota.IDComplemento);
                    NombreComplemento = SecurityElement.Escape(comple_nota.NombreComplemento);

                    string complement_notas_fecha_emision_doc_origen = SecurityElement.Escape(comple_nota.FechaEmisionDocumentoOrigen);
                    string complement_notas_motivo_ajuste = SecurityElement.Escape(comple_nota.MotivoAjuste);
                    string complement_notas_num_autori_doc_origen = SecurityElement.Escape(comple_nota.NumeroAutorizacionDocumentoOrigen);
                    string complement_notas_regimen_antiguo = "";
                    string complement_notas_num_doc_origen = "";
                    string complement_notas_serie_doc_origen = "";

                    // NumeroDocumentoOrigen, RegimenAntiguo and SerieDocumentoOrigen are left out
                    // when null. MotivoAjuste, FechaEmisionDocumentoOrigen and
                    // NumeroAutorizacionDocumentoOrigen are always written.
                    if (comprobacion_datos_vacios(comple_nota.NumeroDocumentoOrigen, "NumeroDocumentoOrigen", true))
                    {
                        complement_notas_num_doc_origen = "NumeroDocumentoOrigen=\""+ EscaparXml(comple_nota.NumeroDocumentoOrigen)+ "\"";
                    }
                    if (comprobacion_datos_vacios(comple_nota.RegimenAntiguo, "RegimenAntiguo", true))
                    {
                        complement_notas_regimen_antiguo = "RegimenAntiguo=\"" + EscaparXml(comple_nota.RegimenAntiguo) + "\"";
                    }
                    if (comprobacion_datos_vacios(comple_nota.SerieDocumentoOrigen, "SerieDocumentoOrigen", true))
                    {
                        complement_notas_serie_doc_origen = "SerieDocumentoOrigen=\"" + EscaparXml(comple_nota.SerieDocumentoOrigen) + "\"";
                    }


                    // ReferenciasNota is self-closing and holds all of its data as attributes. Its
                    // Version attribute is the literal 0.0, unlike the Version 1 of the other
                    // complements.
                    string complemento_notas =
                        "<dte:Complemento IDComplemento=\"" + IDComplemento + "\" NombreComplemento=\"" + NombreComplemento + "\" URIComplemento=\"" + URIComplemento + "\">\n" +
                        "<cno:ReferenciasNota " +
                        "xmlns:cno=\"http://www.sat.gob.gt/face2/ComplementoReferenciaNota/0.1.0\" " +
                        "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                        complement_notas_regimen_antiguo + "  " +
                        complement_notas_num_doc_origen +" "+
                        "Version=\"0.0\" " +
                        "MotivoAjuste=\"" + complement_notas_motivo_ajuste + "\" " +
                        "FechaEmisionDocumentoOrigen=\"" + complement_notas_fecha_emision_doc_origen + "\" " +
                        complement_notas_serie_doc_origen+" "+
                        "NumeroAutorizacionDocumentoOrigen=\"" + complement_notas_num_autori_doc_origen + "\" " +
                        "xsi:schemaLocation=\"http://www.sat.gob.gt/face2/ComplementoReferenciaNota/0.1.0 C:\\Users\\User\\Desktop\\FEL\\Esquemas\\GT_Complemento_Referencia_Nota-0.1.0.xsd\"/>\n" +
                    "</dte:Complemento>";

                    complemento_s = complemento_notas;
                    break;
            }
            return complemento_s;
        }


        }
    }

/*
 * Builds an annulment request for an issued document and sends it through two remote calls.
 * Datos_anulacion fills the private AnulacionFel held by the instance. enviar_anulacion_fel then
 * turns that object into XML, gets it signed through Firma_Xml_Emisor, and posts the signed text
 * to the annulment endpoint. XML failures, signing failures and a rejecting answer all come back
 * as one flat text of comma-separated key:value pairs. Network and JSON parsing exceptions are not
 * caught and reach the caller. When GeneraTransaccion is true, the request, the response and the
 * returned certificate are also appended to files named after the identifier.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace conectorfelv2
{
    public class RequestAnulacionFel: IApifelAnulacion
    {
        /// <summary>
        /// The two public methods share this one object, which is never replaced, so a second
        /// Datos_anulacion call overwrites the fields of the same instance.
        /// </summary>
        private AnulacionFel anulacion_fel = new AnulacionFel();


        /// <summary>
        /// Copies the inputs into anulacion_fel: the two dates are parsed and rewritten in a fixed
        /// pattern, and the other values are stored as given, empty or not. It returns true on
        /// every path it completes; unparseable dates throw FormatException instead of returning
        /// false.
        /// </summary>
        public bool Datos_anulacion(string FechaHoraAnulacion, string FechaEmisionDocumentoAnular, string IDReceptor, string NITEmisor, string MotivoAnulacion, string NumeroDocumentoAAnular)
        {
            bool retorno = true;

            // DateTime.Parse reads the text with the current culture, so an ambiguous day/month
            // order is settled by that culture, not by the caller.
            DateTime FHA = DateTime.Parse(FechaHoraAnulacion);            
            DateTime FEDA = DateTime.Parse(FechaEmisionDocumentoAnular);
         
            // The pattern writes the date and time followed by the characters -06:00 (the colons
            // follow the culture's time separator). The offset is not computed from the parsed
            // value or the machine's zone, so any input time is labelled with that same offset.
            anulacion_fel.FechaEmisionDocumentoAnular = FEDA.ToString("yyyy-MM-ddTHH:mm:ss-06:00");
            anulacion_fel.FechaHoraAnulacion = FHA.ToString("yyyy-MM-ddTHH:mm:ss-06:00");
            anulacion_fel.IDReceptor = IDReceptor;
            anulacion_fel.NITEmisor = NITEmisor;
            anulacion_fel.MotivoAnulacion = MotivoAnulacion;

            anulacion_fel.NumeroDocumentoAAnular = NumeroDocumentoAAnular;

            return retorno;
        }

        /// <summary>
        /// Runs the whole send in stages: XML conversion, signing, posting and formatting the
        /// answer. Each stage runs only if the previous one succeeded, and the stage that stops the
        /// flow sets the origen field of the result. The result always has the same keys in the
        /// same order: respuesta, origen, cantidad_errores, descripcion, uuid, serie, numero and a
        /// quoted detalle.
        /// </summary>
        public string enviar_anulacion_fel(string prefijo, string llave, string identificador, string correo_copia, string alias_pfx, string llave_pfx, bool GeneraTransaccion)
        {
            string resultado = "";

            GenerarXml miXml = new GenerarXml();
            Respuesta datos_XML = miXml.ToXml(this.anulacion_fel);
            // An error count of one or more stops the flow here, so nothing is signed or sent.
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
                // detalle joins the conversion errors, each followed by a space; two errors "a"
                // and "b" give detalle:"a b ". The loop reads errores by index, so the list must
                // hold at least cantidad_errores entries.
                for (int x = 0; x < datos_XML.cantidad_errores; x++)
                {
                    resultado = resultado + datos_XML.errores[x] + " ";
                }
                resultado += "\"";
            }
            else
            {
                // Signing is a separate HTTP call. Only the xml text it returns, not the unsigned
                // XML, goes into the annulment request.
                Respuesta firma_realizada = Firma_Xml_Emisor(datos_XML.xml, datos_XML.tipo_operacion, alias_pfx, llave_pfx);
                if (firma_realizada.resultado == true)
                {


                    // The body is assembled as text: the NIT comes from the data stored by
                    // Datos_anulacion, and the signed text becomes the xml_dte value.
                    string peticion_json = "{\n   " +
                                            "\"nit_emisor\":\"" + anulacion_fel.NITEmisor + "\",\n   " +
                                            "\"correo_copia\":\"" + correo_copia + "\",\n   " +
                                            "\"xml_dte\":\"" + firma_realizada.xml + "\"\n" +
                                            "}";

                    // The appSettings key url_anulacion overrides the built-in endpoint; when the
                    // key is absent the indexer returns null and the default is used.
                    WebRequest request = WebRequest.Create(ConfigurationManager.AppSettings["url_anulacion"] ?? "https://certificador.feel.com.gt/fel/anulacion/v2/dte");
                    request.Method = "POST";

                    if (GeneraTransaccion)
                    {
                        // The request is written before the call, so the file exists even if the
                        // send later throws. File.AppendText adds to an existing file for the same
                        // identifier instead of replacing it, and it throws if the folder is
                        // missing.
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
                    // ContentLength is the UTF-8 byte count, not the character count; a body
                    // containing one ñ is one byte longer than its string length.
                    request.ContentLength = byteArray.Length;

                    Stream dataStream = request.GetRequestStream();

                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    // GetResponse throws WebException for an HTTP error status, so only answers
                    // delivered as success reach the parsing below.
                    WebResponse response = request.GetResponse();
                    dataStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream);
                    string responseFromServer = reader.ReadToEnd();
                    reader.Close();
                    dataStream.Close();
                    response.Close();

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // The answer becomes a dictionary. Indexing a key the answer lacks throws
                    // KeyNotFoundException, while the ?. operators below only guard keys that are
                    // present with a JSON null value.
                    var json = serializer.Deserialize<Dictionary<object, object>>(responseFromServer);

                    // JavaScriptSerializer turns a JSON true into a bool whose ToString is "True",
                    // so this matches a boolean true as well as the string "True". Anything else,
                    // including false, takes the rejection branch.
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
                            // The certificate arrives as base64 and is decoded to UTF-8 text
                            // before saving. This runs before the response file is written, so a
                            // missing or malformed xml_certificado throws and no response file is
                            // written.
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
                        // A rejection leaves uuid, serie and numero empty even if the server sent
                        // them; the raw answer in detalle still holds everything.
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
                    // A signing failure reports exactly one error with the signer's description,
                    // and the annulment endpoint is never contacted.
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

            return resultado;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text. For example, "ab" gives the bytes 61 62 and the
        /// text "YWI=", while "ñ" takes two bytes and gives "w7E=".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Posts the base64 XML to the signing service with es_anulacion set to S and maps the
        /// answer into a Respuesta. On success, xml holds the returned archivo and errores is null.
        /// Otherwise xml is empty and errores holds the description once, matching cantidad_errores
        /// of 1.
        /// </summary>
        private Respuesta Firma_Xml_Emisor(string xml_a_firmar, string tipo_operacion, string alias_pfx, string llave_pfx)
        {
            Respuesta resultado = new Respuesta();

            string base64_XML = Base64Encode(xml_a_firmar);
            // Base64 text uses only letters, digits, +, / and =, so it can sit inside the JSON
            // quotes without escaping.
            string peticion_a_firmar = "{ \n" +
                    "	\"llave\":\"" + llave_pfx + "\", \n" +
                    "	\"archivo\": \"" + base64_XML + "\", \n" +
                    "	\"codigo\": \"N/A\", \n" +
                    "	\"alias\":  \"" + alias_pfx + "\", \n" +
                    "	\"es_anulacion\": \"S\" \n" +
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

    }
}

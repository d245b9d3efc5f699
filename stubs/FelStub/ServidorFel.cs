// Stand-in, for tests and the example only, for the two services that the library posts to: the
// issuer's signing service (sign_solicitud_firmas/firma_xml) and the certifier
// (fel/certificacion/v2/dte and fel/anulacion/v2/dte). It is not the real signer or certifier: it
// signs with an RSA key made at start and keeps what it certified in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml;

namespace FelStub
{
    /// <summary>
    /// Serves the signer and the certifier on one HttpListener prefix, accepting one alias and
    /// llave for the signer and one usuario and llave for the certifier.
    /// </summary>
    public class ServidorFel
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly RSA llave_firma = new RSACryptoServiceProvider(2048);
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly string alias_pfx, llave_pfx, usuario, llave;
        /// <summary>
        /// UUID certified, with the NIT it was certified for.
        /// </summary>
        private readonly Dictionary<string, string> certificados = new Dictionary<string, string>();
        private readonly HashSet<string> anulados = new HashSet<string>();

        public ServidorFel(string prefijo, string alias_pfx, string llave_pfx, string usuario, string llave)
        {
            listener.Prefixes.Add(prefijo);
            this.alias_pfx = alias_pfx;
            this.llave_pfx = llave_pfx;
            this.usuario = usuario;
            this.llave = llave;
        }

        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("uso: FelStub.exe alias_pfx llave_pfx usuario llave [prefijo, por defecto http://127.0.0.1:8480/]");
                Environment.Exit(2);
            }
            string prefijo = args.Length > 4 ? args[4] : "http://127.0.0.1:8480/";
            new ServidorFel(prefijo, args[0], args[1], args[2], args[3]).Iniciar();
            Console.WriteLine("FelStub escuchando en " + prefijo);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Iniciar()
        {
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            listener.Close();
        }

        private void Atender()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }

                Dictionary<string, object> respuesta;
                try
                {
                    string cuerpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    respuesta = Responder(contexto.Request.Url.AbsolutePath, contexto.Request.Headers, serializer.Deserialize<Dictionary<string, object>>(cuerpo));
                }
                catch (Exception ex)
                {
                    // A body that is not JSON, or an archivo or xml_dte that is not Base64 of XML.
                    respuesta = Rechazo("Servicio", ex.Message);
                }

                byte[] datos = Encoding.UTF8.GetBytes(serializer.Serialize(respuesta));
                contexto.Response.ContentType = "application/json";
                contexto.Response.ContentLength64 = datos.Length;
                contexto.Response.OutputStream.Write(datos, 0, datos.Length);
                contexto.Response.Close();
            }
        }

        private Dictionary<string, object> Responder(string ruta, NameValueCollection encabezados, Dictionary<string, object> peticion)
        {
            if (ruta.EndsWith("/sign_solicitud_firmas/firma_xml"))
            {
                return Firmar(peticion);
            }
            if (ruta.EndsWith("/fel/certificacion/v2/dte"))
            {
                return Certificar(encabezados, peticion, "GTDocumento");
            }
            if (ruta.EndsWith("/fel/anulacion/v2/dte"))
            {
                return Certificar(encabezados, peticion, "GTAnulacionDocumento");
            }
            return Rechazo("Servicio", "Ruta desconocida " + ruta);
        }

        /// <summary>
        /// Signs the whole document with an enveloped XML-DSig signature appended to its root.
        /// </summary>
        private Dictionary<string, object> Firmar(Dictionary<string, object> peticion)
        {
            if (Texto(peticion, "alias") != alias_pfx || Texto(peticion, "llave") != llave_pfx)
            {
                return Rechazo("Firma por parte del Emisor", "Alias o llave del certificado incorrectos.");
            }
            XmlDocument documento = CargarXml(Texto(peticion, "archivo"));

            SignedXml firma = new SignedXml(documento) { SigningKey = llave_firma };
            Reference referencia = new Reference("");
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            firma.AddReference(referencia);
            firma.ComputeSignature();
            documento.DocumentElement.AppendChild(documento.ImportNode(firma.GetXml(), true));

            Dictionary<string, object> respuesta = Respuesta(true, "Firma por parte del Emisor", "Documento firmado correctamente.");
            respuesta["archivo"] = Base64(documento.OuterXml);
            return respuesta;
        }

        /// <summary>
        /// Certifies a GTDocumento under a new UUID, or cancels (GTAnulacionDocumento) one that was
        /// certified for the same NIT and not yet cancelled.
        /// </summary>
        private Dictionary<string, object> Certificar(NameValueCollection encabezados, Dictionary<string, object> peticion, string raiz)
        {
            const string origen = "Certificador";
            if (encabezados["usuario"] != usuario || encabezados["llave"] != llave)
            {
                return Rechazo(origen, "Usuario o llave incorrectos.");
            }
            XmlDocument documento = CargarXml(Texto(peticion, "xml_dte"));

            XmlNodeList firmas = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            SignedXml firma = new SignedXml(documento);
            if (firmas.Count != 1)
            {
                return Rechazo(origen, "El documento no esta firmado.");
            }
            firma.LoadXml((XmlElement)firmas[0]);
            if (!firma.CheckSignature(llave_firma))
            {
                return Rechazo(origen, "La firma del documento no es valida.");
            }
            if (documento.DocumentElement.LocalName != raiz)
            {
                return Rechazo(origen, "Se esperaba un documento " + raiz + ".");
            }
            string nit = documento.SelectSingleNode("//@NITEmisor")?.Value;
            if (nit != Texto(peticion, "nit_emisor"))
            {
                return Rechazo(origen, "El NITEmisor del documento no es el de nit_emisor.");
            }

            string uuid;
            string nit_certificado;
            if (raiz == "GTAnulacionDocumento")
            {
                uuid = documento.SelectSingleNode("//@NumeroDocumentoAAnular")?.Value ?? "";
                if (!certificados.TryGetValue(uuid, out nit_certificado) || nit_certificado != nit || !anulados.Add(uuid))
                {
                    return Rechazo(origen, "El documento " + uuid + " no fue certificado para este NIT o ya fue anulado.");
                }
            }
            else
            {
                uuid = Guid.NewGuid().ToString().ToUpper();
                certificados.Add(uuid, nit);
            }

            string hexadecimal = uuid.Replace("-", "");
            string serie = hexadecimal.Substring(0, 8);
            long numero = Convert.ToInt64(hexadecimal.Substring(8, 8), 16);

            string dte = documento.DocumentElement.NamespaceURI;
            XmlElement certificacion = documento.CreateElement("dte", "Certificacion", dte);
            XmlElement autorizacion = documento.CreateElement("dte", "NumeroAutorizacion", dte);
            autorizacion.SetAttribute("Serie", serie);
            autorizacion.SetAttribute("Numero", numero.ToString());
            autorizacion.InnerText = uuid;
            certificacion.AppendChild(autorizacion);
            certificacion.AppendChild(documento.CreateElement("dte", "FechaHoraCertificacion", dte)).InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            documento.DocumentElement.AppendChild(certificacion);

            Dictionary<string, object> respuesta = Respuesta(true, origen, raiz == "GTDocumento" ? "Documento certificado." : "Documento anulado.");
            respuesta["uuid"] = uuid;
            respuesta["serie"] = serie;
            respuesta["numero"] = numero;
            respuesta["xml_certificado"] = Base64(documento.OuterXml);
            return respuesta;
        }

        private static XmlDocument CargarXml(string base64)
        {
            XmlDocument documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            return documento;
        }

        private static string Base64(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));
        }

        private static string Texto(Dictionary<string, object> peticion, string campo)
        {
            object valor;
            return peticion.TryGetValue(campo, out valor) ? Convert.ToString(valor) : null;
        }

        private static Dictionary<string, object> Respuesta(bool resultado, string origen, string descripcion)
        {
            return new Dictionary<string, object>
            {
                { "resultado", resultado },
                { "origen", origen },
                { "cantidad_errores", resultado ? 0 : 1 },
                { "descripcion", descripcion }
            };
        }

        private static Dictionary<string, object> Rechazo(string origen, string descripcion)
        {
            return Respuesta(false, origen, descripcion);
        }
    }
}

/*
 * Collects readable error messages for an invoice object or a cancellation object before either is
 * sent for certification. ValidarDatos picks a branch by the runtime class name and walks each
 * section of the object. It calls comprobacion_datos_vacios for each required field, which appends
 * a message to the shared lista_errores instead of throwing; each complement goes to
 * valida_complementos, which checks it the same way. A failed check does not stop the walk, so one
 * call returns every problem it finds. The list lives on the instance and nothing here clears it,
 * so a second call on the same instance returns the earlier messages as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace conectorfelv2
{
    /// <summary>
    /// The only state is lista_errores; ValidarDatos, valida_complementos and
    /// comprobacion_datos_vacios all write into it.
    /// </summary>
    class ValidacionGeneralDatos
    {
        /// <summary>
        /// ValidarDatos returns this same list object, not a copy, so further checks on the
        /// instance keep appending to the list the caller already holds.
        /// </summary>
        public List<string> lista_errores { get; set; } = new List<string>();


        /// <summary>
        /// An empty result means no check failed. The comparison uses Type.Name, which has no
        /// namespace. A type other than DocumentoFel or AnulacionFel matches neither branch and
        /// gets back the list unchanged. transaccion must not be null, because GetType is called on
        /// it directly.
        /// </summary>
        public List<string> ValidarDatos(object transaccion)
        {

            if ("DocumentoFel".Equals(transaccion.GetType().Name.ToString()))
            {
                var fel = (DocumentoFel)transaccion;

                // comprobacion_nodos_nulos returns true when the node is missing, so the negation
                // means the section is present and its fields can be read.
                if (!comprobacion_nodos_nulos(fel.datos_generales))
                {

                    var DatosGenerales = fel.datos_generales;
                    //-------------- datos generales requeridos y que son datos todos obligatorios --------------
                    var FechaHoraEmision = DatosGenerales.FechaHoraEmision;
                    var CodigoMoneda = DatosGenerales.CodigoMoneda;
                    var Tipo = DatosGenerales.Tipo;
                    var NumeroAcceso = DatosGenerales.NumeroAcceso;
                    var Exportacion = DatosGenerales.Exportacion;


                    // true also asks for the empty-string check, so these values must be strings.
                    // An empty FechaHoraEmision adds "El campo obligatorio [FechaHoraEmision] esta
                    // vacio."
                    comprobacion_datos_vacios(FechaHoraEmision, "FechaHoraEmision", true);
                    comprobacion_datos_vacios(CodigoMoneda, "CodigoMoneda", true);
                    comprobacion_datos_vacios(Tipo, "Tipo", true);

                }
                else
                {
                    lista_errores.Add("Error, no esta presente el objecto [DatosGenerales] ");
                }


                if (!comprobacion_nodos_nulos(fel.datos_emisor))
                {
                    //--------------- datos emisor --------------

                    var datos_emisor = fel.datos_emisor;

                    var CorreoEmisor = datos_emisor.CorreoEmisor;
                    var CodigoEstablecimiento = datos_emisor.CodigoEstablecimiento;
                    var NITEmisor = datos_emisor.NITEmisor;
                    var NombreComercial = datos_emisor.NombreComercial;
                    var AfiliacionIVA = datos_emisor.AfiliacionIVA;
                    var NombreEmisor = datos_emisor.NombreEmisor;
                    var Direccion = datos_emisor.Direccion;
                    var CodigoPostal = datos_emisor.CodigoPostal;
                    var Municipio = datos_emisor.Municipio;
                    var Departamento = datos_emisor.Departamento;
                    var Pais = datos_emisor.Pais;

                    // false skips the string cast, so this field need not be a string. Only null
                    // is reported, and a value-type field, once boxed, is never null, so it always
                    // passes, zero included.
                    comprobacion_datos_vacios(CodigoEstablecimiento, "CodigoEstablecimiento", false);
                    comprobacion_datos_vacios(NITEmisor, "NITEmisor", true);
                    comprobacion_datos_vacios(NombreComercial, "NombreComercial", true);
                    comprobacion_datos_vacios(AfiliacionIVA, "AfiliacionIVA", true);
                    comprobacion_datos_vacios(NombreEmisor, "NombreEmisor", true);
                    comprobacion_datos_vacios(Direccion, "Direccion", true);
                    comprobacion_datos_vacios(CodigoPostal, "CodigoPostal", true);
                    comprobacion_datos_vacios(Municipio, "Municipio", true);
                    comprobacion_datos_vacios(Departamento, "Departamento", true);
                    comprobacion_datos_vacios(Pais, "Pais", true);
                }
                else
                {
                    lista_errores.Add("Error, no esta presente el objecto [DatosEmisor] ");
                }




                if (!comprobacion_nodos_nulos(fel.datos_receptor))
                {
                    var datos_receptor = fel.datos_receptor;
                    var IDReceptor = datos_receptor.IDReceptor;
                    var CorreoReceptor = datos_receptor.CorreoReceptor;
                    var NombreReceptor = datos_receptor.NombreReceptor;
                    var _Direccion = datos_receptor.Direccion;
                    var _CodigoPostal = datos_receptor.CodigoPostal;
                    var _Municipio = datos_receptor.Municipio;
                    var _Departamento = datos_receptor.Departamento;
                    var _Pais = datos_receptor.Pais;
                    var TipoEspecial = datos_receptor.TipoEspecial;

                    // These names repeat the emitter's field names, so the labels below add "del
                    // Receptor" to tell the two sections apart in the messages.
                    comprobacion_datos_vacios(IDReceptor, "IDReceptor", true);
                    comprobacion_datos_vacios(NombreReceptor, "NombreReceptor", true);
                    comprobacion_datos_vacios(_Direccion, "Direccion del Receptor", true);
                    comprobacion_datos_vacios(_CodigoPostal, "CodigoPostal del Receptor", true);
                    comprobacion_datos_vacios(_Municipio, "Municipio del Receptor", true);
                    comprobacion_datos_vacios(_Departamento, "Departamento del Receptor", true);
                    comprobacion_datos_vacios(_Pais, "Pais del Receptor", true);
                }
                else
                {
                    lista_errores.Add("Error, no esta presente el objecto [DatosReceptor] ");
                }



                // frases must be a non-null list, because Count is read without a null check. An
                // invoice with no frases adds no error.
                var cantidad_frases = fel.frases.Count;
                if (cantidad_frases == 0)
                {
                    
                }
                else
                {
                    for (int i = 0; i < fel.frases.Count; i++)
                    {
                        // Messages count from 1: the frase at index 0 is reported as "Frase No.
                        // 1". Both codes are only null-checked.
                        comprobacion_datos_vacios(fel.frases[i].TipoFrase, "TipoFrase, de la Frase No. " + (i + 1), false);
                        comprobacion_datos_vacios(fel.frases[i].CodigoEscenario, "CodigoEscenario de la Frase No. " + (i + 1), false);
                    }
                }






                var cantidad_items = fel.items.Count;
                // At least one item is required. An empty list adds one error and skips all
                // per-item and per-tax checks.
                if (cantidad_items > 0)
                {
                    //--------------- Items ---------------
                    for (int i = 0; i < fel.items.Count; i++)
                    {
                        // Only BienOServicio and Descripcion get the empty-string check. The other
                        // item fields use false, so only null is reported, and an empty string in
                        // one of them would pass.
                        comprobacion_datos_vacios(fel.items[i].BienOServicio, "BienOServicio, del Detalle No. " + (i + 1), true);
                        comprobacion_datos_vacios(fel.items[i].Cantidad, "Cantidad, del Detalle No. " + (i + 1), false);
                        comprobacion_datos_vacios(fel.items[i].Descripcion, "Descripcion, del Detalle No. " + (i + 1), true);
                        comprobacion_datos_vacios(fel.items[i].NumeroLinea, "NumeroLinea, del Detalle No. " + (i + 1), false);
                        comprobacion_datos_vacios(fel.items[i].Precio, "Precio, del Detalle No. " + (i + 1), false);
                        comprobacion_datos_vacios(fel.items[i].PrecioUnitario, "PrecioUnitario, del Detalle No. " + (i + 1), false);
                        comprobacion_datos_vacios(fel.items[i].Total, "Total, del Detalle No. " + (i + 1), false);




                        //----- impuestos_detalle -----
                        var cantidad_impu_detalle = fel.items[i].impuestos_detalle.Count;
                        // Each item's impuestos_detalle must be a non-null list; an item with no
                        // taxes is accepted.
                        if (cantidad_impu_detalle == 0)
                        {
                           
                        }
                        else
                        {
                            for (int j = 0; j < fel.items[i].impuestos_detalle.Count; j++)
                            {
                                // Messages name both positions. An empty NombreCorto in the second
                                // tax of the third item reads "El campo obligatorio [NombreCorto
                                // del Impuesto No. 2 del Detalle No. 3] esta vacio."
                                comprobacion_datos_vacios(fel.items[i].impuestos_detalle[j].NombreCorto, "NombreCorto del Impuesto No. " + (j + 1) + " del Detalle No. " + (i + 1), true);
                                comprobacion_datos_vacios(fel.items[i].impuestos_detalle[j].MontoImpuesto, "MontoImpuesto del Impuesto No. " + (j + 1) + " del Detalle No. " + (i + 1), false);
                                comprobacion_datos_vacios(fel.items[i].impuestos_detalle[j].CodigoUnidadGravable, "CodigoUnidadGravable del Impuesto No. " + (j + 1) + " del Detalle No. " + (i + 1), false);

                            }
                        }


                    }
                }
                else
                {
                    lista_errores.Add("Error, debe de existir al menos un Detalle.");
                }






                // Summary taxes are optional, but the list must be non-null. Each entry present
                // needs a non-empty NombreCorto and a non-null TotalMontoImpuesto, and the latter
                // is reported under the label MontoImpuesto.
                var cantidad_impuestos_resumen = fel.impuestos_resumen.Count;
                if (cantidad_impuestos_resumen == 0)
                {
                    
                }
                else
                {
                    //--------------- Seccion de Impuestos Resumen ---------------
                    for (int i = 0; i < fel.impuestos_resumen.Count; i++)
                    {
                        comprobacion_datos_vacios(fel.impuestos_resumen[i].NombreCorto, "NombreCorto, de la seccion TotalImpuestos No. " + (i + 1), true);
                        comprobacion_datos_vacios(fel.impuestos_resumen[i].TotalMontoImpuesto, "MontoImpuesto, de la seccion TotalImpuestos No. " + (i + 1), false);
                    }
                }


                // totales is required. When it is missing one error is added; otherwise GranTotal
                // is only null-checked.
                if (!comprobacion_nodos_nulos(fel.totales))
                {
                    //----------- totales ----------

                    var granTotal = fel.totales.GranTotal;
                    comprobacion_datos_vacios(granTotal, "GranTotal", false);

                }
                else
                {
                    lista_errores.Add("Error, no esta presente el objecto obligatorio [totales]");
                }

                var cantidad_complementos = fel.complementos.Count;
                if (cantidad_complementos == 0)
                {
                  
                }
                else
                {
                    // The index passed is zero-based; valida_complementos adds one for the
                    // messages.
                    for (int i = 0; i < cantidad_complementos; i++)
                    {
                        valida_complementos(fel.complementos[i], i);
                    }
                }

              

            }



            // This is a separate if, not an else-if, but a type name can match only one of the two
            // literals, so at most one branch runs.
            if ("AnulacionFel".Equals(transaccion.GetType().Name.ToString()))
            {
                // A cancellation is flat, with no nested sections, so there are no missing-node
                // checks here. All six fields must be non-empty strings.
                var anulacion = (AnulacionFel)transaccion;


                var FechaHoraAnulacion = anulacion.FechaHoraAnulacion;
                var NITEmisor = anulacion.NITEmisor;
                var FechaEmisionDocumentoAnular = anulacion.FechaEmisionDocumentoAnular;
                var IDReceptor = anulacion.IDReceptor;
                var NumeroDocumentoAAnular = anulacion.NumeroDocumentoAAnular;
                var MotivoAnulacion = anulacion.MotivoAnulacion;

                comprobacion_datos_vacios(FechaHoraAnulacion, "FechaHoraAnulacion", true);
                comprobacion_datos_vacios(NITEmisor, "NITEmisor", true);
                comprobacion_datos_vacios(FechaEmisionDocumentoAnular, "FechaEmisionDocumentoAnular", true);
                comprobacion_datos_vacios(IDReceptor, "IDReceptor", true);
                comprobacion_datos_vacios(NumeroDocumentoAAnular, "NumeroDocumentoAAnular", true);
                comprobacion_datos_vacios(MotivoAnulacion, "MotivoAnulacion", true);
            }



            // Errors from both branches, plus any left from earlier calls, come back in one list.
            return lista_errores;
        }


        /// <summary>
        /// Dispatches on the complement's class name. A name not listed falls to default and adds
        /// no error, so such a complement passes unchecked. posicion is the zero-based index in the
        /// invoice's complement list.
        /// </summary>
        public void valida_complementos(object complemento, int posicion)
        {
            /*
             switch para validar un objeto por medio del nombre de la clase.
             */
            switch (complemento.GetType().Name.ToString())
            {
                case "ComplementoExportacion":
                    var complemento_exportacion = (ComplementoExportacion)complemento;
                    // Each message embeds the class name and the 1-based position. For example, an
                    // empty Incoterm in the first complement gives "El campo obligatorio
                    // [Incoterm, para el complemento (ComplementoExportacion), Complemento No. 1]
                    // esta vacio."
                    comprobacion_datos_vacios(complemento_exportacion.URIComplemento, "URIComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_exportacion.IDComplemento, "IDComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_exportacion.NombreComplemento, "NombreComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_exportacion.DireccionConsignatarioODestinatario, "DireccionConsignatarioODestinatario, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_exportacion.Incoterm, "Incoterm, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_exportacion.NombreConsignatarioODestinatario, "NombreConsignatarioODestinatario, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);

                    break;

                case "ComplementoCambiaria":
                    var complemento_cambiaria = (ComplementoCambiaria)complemento;
                    comprobacion_datos_vacios(complemento_cambiaria.URIComplemento, "URIComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_cambiaria.IDComplemento, "IDComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_cambiaria.NombreComplemento, "NombreComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);

                    // Count() is the LINQ extension, so abono must be a non-null sequence that can
                    // also be indexed. A cambiaria complement with no payments is accepted.
                    var CantidadAbonos = complemento_cambiaria.abono.Count();
                    if (CantidadAbonos == 0)
                    {
                        
                    }
                    else
                    {
                        for (int i = 0; i < complemento_cambiaria.abono.Count(); i++)
                        {
                            // Only FechaVencimiento gets the empty-string check. NumeroAbono and
                            // MontoAbono are only null-checked, and the MontoAbono label leaves
                            // out the class name.
                            comprobacion_datos_vacios(complemento_cambiaria.abono[i].FechaVencimiento, "FechaVencimiento, del abono No. "+(i+1)+" del complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                            comprobacion_datos_vacios(complemento_cambiaria.abono[i].NumeroAbono, "NumeroAbono, del abono No. " + (i + 1) + " del complemento ("+complemento.GetType().Name.ToString()+"), Complemento No. " + (posicion + 1), false);
                            comprobacion_datos_vacios(complemento_cambiaria.abono[i].MontoAbono, "MontoAbono, del abono No. "+(i+1)+" del Complemento No. " + (posicion + 1), false);
                        }
                       

                      
                    }
                    break;

                case "ComplementoFacturaEspecial":

                    var complemento_especial = (ComplementoFacturaEspecial)complemento;
                    comprobacion_datos_vacios(complemento_especial.URIComplemento, "URIComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_especial.IDComplemento, "IDComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_especial.NombreComplemento, "NombreComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    // The retention amounts use false, so only null is reported.
                    comprobacion_datos_vacios(complemento_especial.RetencionISR, "RetencionISR, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), false);
                    comprobacion_datos_vacios(complemento_especial.TotalMenosRetenciones, "TotalMenosRetenciones, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), false);

                    break;

                case "ComplementoNotas":

                    var complemento_nota = (ComplementoNotas)complemento;
                    // Six fields of a note complement must be non-empty strings; the remaining
                    // note fields are not checked here.
                    comprobacion_datos_vacios(complemento_nota.URIComplemento, "URIComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_nota.IDComplemento, "IDComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_nota.NombreComplemento, "NombreComplemento, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_nota.FechaEmisionDocumentoOrigen, "FechaEmisionDocumentoOrigen, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_nota.MotivoAjuste, "MotivoAjuste, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);
                    comprobacion_datos_vacios(complemento_nota.NumeroAutorizacionDocumentoOrigen, "NumeroAutorizacionDocumentoOrigen, para el complemento (" + complemento.GetType().Name.ToString() + "), Complemento No. " + (posicion + 1), true);



                    break;

                default:
                   
                    break;
            }
        }





        /// <summary>
        /// Returns true when the field passes and false after adding one message; ValidarDatos
        /// ignores the result and reads the list instead. Null always fails with the "es nulo o no
        /// esta presente" message, whatever validar_vacio is. With validar_vacio true, campo must
        /// be a string, since the direct cast throws InvalidCastException for any other type. A
        /// whitespace-only string is not empty for IsNullOrEmpty, so it passes.
        /// </summary>
        public bool comprobacion_datos_vacios(object campo, string nombre_campo, bool validar_vacio)
        {
            bool resul = true;
            if (campo != null)
            {
                if (validar_vacio == true)
                {
                    string valor = (string)campo;
                    if (!string.IsNullOrEmpty(valor))
                    {
                       
                    }
                    else
                    {
                        lista_errores.Add("El campo obligatorio [" + nombre_campo + "] esta vacio.");
                        resul = false;
                    }
                }
            }
            else
            {
                lista_errores.Add("El campo obligatorio [" + nombre_campo + "] es nulo o no esta presente.");
                resul = false;
            }


            return resul;

        }


        /// <summary>
        /// Returns true when the node is absent, so callers negate it to test for presence.
        /// </summary>
        public bool comprobacion_nodos_nulos(object campo)
        {
            return campo == null;
        }

    }
}

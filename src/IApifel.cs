using System;



namespace conectorfelv2
{
    /// <summary>
    /// The contract for building a certification request step by step and then sending it. The bool
    /// results report whether each piece was added.
    /// </summary>
    public interface IApifel
    {

        //Interfaz para realizar las pruebas de la dll
        string test_dll(String nombre);


        /// <summary>
        /// Metodo para agregar o añadir los datos generales al objeto para la peticion de certificación
        /// </summary>
        /// <param name="CodigoMoneda">Codigo de la moneda para la factura</param>
        /// <param name="FechaHoraEmision">Fecha de la factura</param>
        /// <param name="Tipo">Tipo de la factura</param>
        /// <param name="Exportacion">Si la francturacion es de exportacion osea extranjera o no </param>
        /// <param name="NumeroAcceso">Numero de acceso de la factura(el numero de factura)</param>
        /// <returns></returns>
        bool Datos_generales(string CodigoMoneda, string FechaHoraEmision, string Tipo, string Exportacion, string NumeroAcceso, string TipoPersoneria);


        /// <summary>
        /// Metodo para agregar o añadir los datos del emisor al objeto de la peticion de certificación.
        /// </summary>
        /// <param name="AfiliacionIVA"></param>
        /// <param name="CodigoEstablecimiento"></param>
        /// <param name="NITEmisor"></param>
        /// <param name="NombreComercial"></param>
        /// <param name="NombreEmisor"></param>
        /// <returns></returns>
        bool Datos_emisor(string AfiliacionIVA, Int32 CodigoEstablecimiento, string CodigoPostal, string CorreoEmisor, string Pais, string Departamento, string Municipio, string Direccion, string NITEmisor, string NombreEmisor, string NombreComercial);


        /// <summary>
        /// Metodo para agregar o añadir los datos del receptor al objeto para la petición de certificación
        /// </summary>
        /// <param name="IDReceptor"></param>
        /// <param name="NombreReceptor"></param>
        /// <returns></returns>
        bool Datos_receptor(string IDReceptor, string NombreReceptor, string CodigoPostal, string CorreoReceptor, string Pais, string Departamento, string Municipio, string Direccion, string TipoEspecial);


        /// <summary>
        /// Metodo para agregar o añadir las frases al objeto de la petición de certificación
        /// </summary>
        /// <param name="frase"></param>
        /// <param name="escenario"></param>
        /// <param name="NumeroResolucion"></param>
        /// <param name="FechaResolucion"></param>
        /// <returns></returns>
        bool Frases(Int32 frase, Int32 escenario, string NumeroResolucion, string FechaResolucion);



        /// <summary>
        /// Metodo para agregar o añadir los items al objeto de la petición de certificación con un impuesto.
        /// </summary>
        /// <param name="BienOServicio"></param>
        /// <param name="Cantidad"></param>
        /// <param name="Descripcion"></param>
        /// <param name="NumeroLinea"></param>
        /// <param name="Precio"></param>
        /// <param name="PrecioUnitario"></param>
        /// <param name="Descuento"></param>
        /// <param name="Total"></param>
        /// <param name="NombreCorto1"></param>
        /// <param name="CodigoUnidadGravable1"></param>
        /// <param name="CantidadUnidadesGravables1"></param>
        /// <param name="MontoGravable1"></param>
        /// <param name="MontoImpuesto1"></param>
        /// <returns></returns>
        bool Item_un_impuesto(string BienOServicio, string UnidadMedida , string Cantidad, string Descripcion, Int32 NumeroLinea, string PrecioUnitario, string Precio, string Descuento, string Total, string NombreCorto1, Int32 CodigoUnidadGravable1, string CantidadUnidadesGravables1, string MontoGravable1, string MontoImpuesto1);



        /// <summary>
        /// Metodo para agregar o añadir los items al objeto de la petición de certificación con dos impuestos.
        /// </summary>
        /// <param name="BienOServicio"></param>
        /// <param name="Cantidad"></param>
        /// <param name="Descripcion"></param>
        /// <param name="NumeroLinea"></param>
        /// <param name="Precio"></param>
        /// <param name="PrecioUnitario"></param>
        /// <param name="Descuento"></param>
        /// <param name="Total"></param>
        /// <param name="NombreCorto1"></param>
        /// <param name="CodigoUnidadGravable1"></param>
        /// <param name="CantidadUnidadesGravables1"></param>
        /// <param name="MontoGravable1"></param>
        /// <param name="MontoImpuesto1"></param>
        /// <param name="NombreCorto2"></param>
        /// <param name="CodigoUnidadGravable2"></param>
        /// <param name="CantidadUnidadesGravables2"></param>
        /// <param name="MontoGravable2"></param>
        /// <param name="MontoImpuesto2"></param>
        /// <returns></returns>
        bool Item_dos_impuestos(string BienOServicio, string UnidadMedida, string Cantidad, string Descripcion, Int32 NumeroLinea, string PrecioUnitario, string Precio, string Descuento, string Total, string NombreCorto1, Int32 CodigoUnidadGravable1, string CantidadUnidadesGravables1, string MontoGravable1, string MontoImpuesto1, string NombreCorto2, Int32 CodigoUnidadGravable2, string CantidadUnidadesGravables2, string MontoGravable2, string MontoImpuesto2);



        /// <summary>
        /// Metodo para agregar o añadir los items al objeto de la petición de certificación sin ningún impuesto
        /// </summary>
        /// <param name="BienOServicio"></param>
        /// <param name="Cantidad"></param>
        /// <param name="Descripcion"></param>
        /// <param name="NumeroLinea"></param>
        /// <param name="Precio"></param>
        /// <param name="PrecioUnitario"></param>
        /// <param name="Descuento"></param>
        /// <param name="Total"></param>
        /// <returns></returns>
        bool Item_sin_impuesto(string BienOServicio, string UnidadMedida, string Cantidad, string Descripcion, Int32 NumeroLinea, string PrecioUnitario, string Precio, string Descuento, string Total);


        /// <summary>
        /// Metodo para agregar o añadir los impuestos resumenes (al final de los Items )
        /// </summary>
        /// <param name="NombreCorto"></param>
        /// <param name="TotalMontoImpuesto"></param>
        /// <returns></returns>
        bool total_impuestos(string NombreCorto, string TotalMontoImpuesto);


        /// <summary>
        /// Metodo para añadir o agregar los totales al objeto de la peticion de certificación.
        /// </summary>
        /// <param name="GranTotal"></param>
        /// <returns></returns>
        bool Totales(string GranTotal);


        /// <summary>
        /// Metodo para añkadir o agregar los datos de las adendas antes de la certficacion.
        /// </summary>
        /// <param name="LLave"></param>
        /// <param name="Valor"></param>
        /// <returns></returns>
        bool Adendas(string LLave, string Valor);


        /// <summary>
        /// Metodo para agregar o añadir definitivamente las adendas al objeto de la petición de certificación.
        /// </summary>
        /// <returns></returns>
        bool Agregar_adendas();


        /// <summary>
        /// Metodo para agregar o añadir el complemento de exportacion al objeto definitivo de la petición de certificación.
        /// </summary>
        /// <param name="IDComplemento"></param>
        /// <param name="NombreComplemento"></param>
        /// <param name="URIComplemento"></param>
        /// <param name="CodigoComprador"></param>
        /// <param name="CodigoConsignatarioODestinatario"></param>
        /// <param name="CodigoExportador"></param>
        /// <param name="DireccionComprador"></param>
        /// <param name="DireccionConsignatarioODestinatario"></param>
        /// <param name="Incoterm"></param>
        /// <param name="NombreComprador"></param>
        /// <param name="NombreConsignatarioODestinatario"></param>
        /// <param name="NombreExportador"></param>
        /// <param name="OtraReferencia"></param>
        /// <returns></returns>
        bool Complemento_exportacion(string IDComplemento, string NombreComplemento, string URIComplemento, string CodigoComprador, string CodigoConsignatarioODestinatario, string CodigoExportador, string DireccionComprador, string DireccionConsignatarioODestinatario, string Incoterm, string NombreComprador, string NombreConsignatarioODestinatario, string NombreExportador, string OtraReferencia);

        /// <summary>
        /// Metodo para agregar o añadir el complemecnto cambiaria al objeto definitivo de la petición de certificación.
        /// </summary>
        /// <param name="IDComplemento"></param>
        /// <param name="NombreComplemento"></param>
        /// <param name="URIComplemento"></param>
        /// <returns></returns>
        bool Complemento_cambiaria(string IDComplemento, string NombreComplemento, string URIComplemento);


        /// <summary>
        /// Metodo para agregar o añadir el conjunto de abonos para el complemento cambiaria
        /// </summary>
        /// <param name="fecha_vencimiento"></param>
        /// <param name="numero_abono"></param>
        /// <param name="monto_abono"></param>
        /// <returns></returns>
        bool Abonos_factura_cambiaria(string fecha_vencimiento, Int32 numero_abono, string monto_abono);



        /// <summary>
        /// Metodo para agregar o añadir el complemento especial al objecto definitivo para la petición de certificación.
        /// </summary>
        /// <param name="IDComplemento"></param>
        /// <param name="NombreComplemento"></param>
        /// <param name="URIComplemento"></param>
        /// <param name="RetencionISR"></param>
        /// <param name="RetencionIVA"></param>
        /// <param name="TotalMenosRetenciones"></param>
        /// <returns></returns>
        bool Complemento_especial(string IDComplemento, string NombreComplemento, string URIComplemento, string RetencionISR, string RetencionIVA, string TotalMenosRetenciones);


        /// <summary>
        /// Metodo para agregar o añadir el complemento de notas al objeto definitivo de la petición de certificación
        /// </summary>
        /// <param name="IDComplemento"></param>
        /// <param name="NombreComplemento"></param>
        /// <param name="URIComplemento"></param>
        /// <param name="FechaEmisionDocumentoOrigen"></param>
        /// <param name="MotivoAjuste"></param>
        /// <param name="NumeroAutorizacionDocumentoOrigen"></param>
        /// <param name="RegimenAntiguo"></param>
        /// <param name="SerieDocumentoOrigen"></param>
        /// <param name="NumeroDocumentoOrigen"></param>
        /// <returns></returns>
        bool Complemento_notas(string IDComplemento, string NombreComplemento, string URIComplemento, string FechaEmisionDocumentoOrigen, string MotivoAjuste, string NumeroAutorizacionDocumentoOrigen, string RegimenAntiguo, string SerieDocumentoOrigen, string NumeroDocumentoOrigen);


                /// <summary>
        /// Metodo para agregar o añadir el complemento ecp walmart al objeto definitivo.
        /// </summary>
        /// <param name="WMNumeroVendedor"></param>
        /// <param name="WMNumeroOrden"></param>
        /// <param name="WMEnviarGLN"></param>
        /// <param name="WMFechaOrden"></param>
        /// <returns></returns>
        bool Complemento_walmart(string WMNumeroVendedor, string WMNumeroOrden, string WMEnviarGLN, string WMFechaOrden);





        /// <summary>
        /// Metodo para la certificación de una petición para una factura donde se le pasa el prfijo,la llave
        /// el identificador de la solicitud,correo de copia si aplica y cuaquier alias de un pfx y llave de un pfx de
        /// cualquier certificador.
        /// </summary>
        /// <param name="prefijo"></param>
        /// <param name="llave"></param>
        /// <param name="identificador"></param>
        /// <param name="correo_copia"></param>
        /// <param name="alias_pfx"></param>
        /// <param name="llave_pfx"></param>
        /// <param name="GeneraTransaccion"></param>
        /// <returns></returns>
        string enviar_peticion_fel(string prefijo, string llave, string identificador ,string correo_copia, string alias_pfx, string llave_pfx,  bool GeneraTransaccion );


    }
}

namespace conectorfelv2
{
    /// <summary>
    /// The contract for building and sending a cancellation request. Every field in Datos_anulacion
    /// must be a non-empty string to pass validation.
    /// </summary>
    public interface IApifelAnulacion
    {

        /// <summary>
        /// Metodo para agregar o añadir los datos de la anulacion al objeto para la peticion de anulacion
        /// </summary>
        /// <param name="FechaHoraAnulacion">Fecha y hora de cuando se realiza la anulacion</param>
        /// <param name="IDReceptor">Nit o id receptor</param>
        /// <param name="NITEmisor">Nit o id Emisor</param>
        /// <param name="FechaEmisionDocumentoAnular">Fecha de la emision de el documento que se desea anular</param>
        /// <param name="NumeroDocumentoAAnular">Numero de Acceso de la factura</param>
        /// <param name="MotivoAnulacion">Motivo por el cual se anula el documento</param>
        /// <returns></returns>
        bool Datos_anulacion(string FechaHoraAnulacion, string FechaEmisionDocumentoAnular, string IDReceptor, string NITEmisor, string MotivoAnulacion, string NumeroDocumentoAAnular);




        /// <summary>
        /// Metodo para enviar la peticion de anulacion.
        /// </summary>
        /// <param name="prefijo"></param>
        /// <param name="llave"></param>
        /// <param name="identificador"></param>
        /// <param name="correo_copia"></param>
        /// <param name="alias_pfx"></param>
        /// <param name="llave_pfx"></param>
        /// <param name="GeneraTransaccion"></param>
        /// <returns></returns>
        string enviar_anulacion_fel(string prefijo, string llave, string identificador, string correo_copia, string alias_pfx, string llave_pfx, bool GeneraTransaccion);


    }
}

/*
 * Defines the data shape of one document, with DocumentoFel as the root. It holds single blocks
 * for the issuer, general data, the receiver, the totals and one extra complement, plus lists of
 * phrases, items, tax summaries, untyped complements and addenda. The lists are created with the
 * object so callers can add without a null check. The single blocks stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
    /// <summary>
    /// Issuer block; every field but CodigoEstablecimiento is a string, so tax ids keep any
    /// leading zeros.
    /// </summary>
    class DatosEmisor
    {
                
        public string CorreoEmisor { get; set; }
        public string NITEmisor { get; set; }
        public string NombreEmisor { get; set; }
        public int CodigoEstablecimiento { get; set; }
        public string NombreComercial { get; set; }
        public string Direccion { get; set; }
        public string CodigoPostal { get; set; }
        public string Municipio { get; set; }
        public string Departamento { get; set; }
        public string Pais { get; set; }
        public string AfiliacionIVA { get; set; }
    }

    class DatosGenerales
    {
        
        public string FechaHoraEmision { get; set; }
        /// <summary>
        /// Nullable, so an unset access number stays null instead of defaulting to 0.
        /// </summary>
        public int? NumeroAcceso { get; set; }
        public string CodigoMoneda { get; set; }
        public string Tipo { get; set; }
        public string Exportacion { get; set; }
        public string TipoPersoneria { get; set; }
    }

    class DatosReceptor
    {
                 
        /// <summary>
        /// Kept as a string like NITEmisor, so any leading zeros survive.
        /// </summary>
        public string IDReceptor { get; set; }
        public string NombreReceptor { get; set; }
        public string CorreoReceptor { get; set; }
        public string TipoEspecial { get; set; }
        public string Direccion { get; set; }
        public string CodigoPostal { get; set; }
        public string Municipio { get; set; }
        public string Departamento { get; set; }
        public string Pais { get; set; }
    }

    class Totales
    {
        /// <summary>
        /// Has no initializer, unlike the lists on DocumentoFel, so it is null until a caller
        /// assigns one.
        /// </summary>
        public List<TotalImpuesto> TotalImpuestos { get; set; }
        public double GranTotal { get; set; }
    }

    /// <summary>
    /// Four independent doubles; nothing here derives MontoTotal from the other three, so their
    /// consistency depends on whoever fills them.
    /// </summary>
    class ImporteTotal
    {
        public double MontoTotalOperacion { get; set; }
        public double MontoTotalDescuento { get; set; }
        public double MontoTotalImpuestos { get; set; }
        public double MontoTotal { get; set; }
    }

    /// <summary>
    /// Each instance is one entry of DocumentoFel.frases; the resolution number and date are
    /// strings, so either is null when left unset.
    /// </summary>
    class Frases
    {
        public int TipoFrase { get; set; }
        public int CodigoEscenario { get; set; }
        public string NumeroResolucion { get; set; }
        public string FechaResolucion { get; set; }
    }

    /// <summary>
    /// One tax total identified by its short name; Totales holds a list of these.
    /// </summary>
    class TotalImpuesto
    {
        public double MontoTotal { get; set; }
        public string NombreCorto { get; set; }
    }

    class DocumentoFel
    {
        /// <summary>
        /// These five single blocks have no initializer, so each stays null until set.
        /// </summary>
        public DatosEmisor datos_emisor { get; set; }
        public DatosGenerales datos_generales { get; set; }
        public DatosReceptor datos_receptor { get; set; }
        public Totales totales { get; set; }
        public ComplementoWalmart complemento_walmart { get; set; }

        /// <summary>
        /// Created with the object, so a new DocumentoFel starts with empty, non-null collections.
        /// </summary>
        public List<Frases> frases { get; set; } = new List<Frases>();
        public List<Items> items { get; set; } = new List<Items>();
        public List<ImpuestosResumen> impuestos_resumen { get; set; } = new List<ImpuestosResumen>();
        /// <summary>
        /// Typed as Object so instances of unrelated complement classes can share one list; a
        /// reader has to check each element's runtime type before using it.
        /// </summary>
        public List<Object> complementos { get; set; } = new List<Object>();
        public List<Adenda> adendas { get; set; } = new List<Adenda>();
    }
}

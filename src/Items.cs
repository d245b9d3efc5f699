/*
 * Holds one invoice line's quantity, unit, prices, discount and total. impuestos_detalle starts as
 * an empty list, so an item never given taxes produces no Impuestos element.
 */
using System.Collections.Generic;

namespace conectorfelv2
{
    class Items
    {
        public int NumeroLinea { get; set; }
        public string BienOServicio { get; set; }
        public double Cantidad { get; set; }
        public string UnidadMedida { get; set; }
        public string Descripcion { get; set; }
        public double PrecioUnitario { get; set; }
        public double Precio { get; set; }
        public double Descuento { get; set; }
        public double Total { get; set; }
        public List<ImpuestosDetalle> impuestos_detalle { get; set; } = new List<ImpuestosDetalle>();
    }
}

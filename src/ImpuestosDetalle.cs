/*
 * Holds one per-item tax entry. MontoGravable and CantidadUnidadesGravables are nullable, so the
 * XML writer can leave them out.
 */
namespace conectorfelv2
{
    class ImpuestosDetalle
    {
        public string NombreCorto { get; set; }
        public int CodigoUnidadGravable { get; set; }
        public double? MontoGravable { get; set; }
        public double? CantidadUnidadesGravables { get; set; }
        public double MontoImpuesto { get; set; }
        public double Total { get; set; }
    }
}

/*
 * Holds one tax-summary entry: a short tax name and its total amount.
 */
namespace conectorfelv2
{
    class ImpuestosResumen
    {
        public string NombreCorto { get; set; }
        public double TotalMontoImpuesto { get; set; }
    }
}

using conectorfelv2;

namespace conectorfelv2.Tests
{
    /// <summary>
    /// The parts of a document that every test fills in the same way, as a caller would.
    /// </summary>
    static class Documentos
    {
        public const string NitEmisor = "12345678";

        public static RequestCertificacionFel FacturaConEncabezado()
        {
            var fel = new RequestCertificacionFel();
            fel.Datos_generales("GTQ", "2026-03-05 14:30:00", "FACT", "", "", "");
            fel.Datos_emisor("GEN", 1, "01001", "", "GT", "GUATEMALA", "GUATEMALA", "5a avenida 1-23", NitEmisor, "Emisor Sociedad Anonima", "Tienda Central");
            fel.Datos_receptor("CF", "Consumidor Final", "01001", "", "GT", "GUATEMALA", "GUATEMALA", "Ciudad", "");
            return fel;
        }
    }
}

using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace conectorfelv2
{
    /// <summary>
    /// Holds only the grand total as a double.
    /// </summary>
    internal class Totales
    {
        public double GranTotal { get; set; }
    }
   
}

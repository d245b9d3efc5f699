/*
 * Contains only an empty Main entry point, so running it does nothing.
 */
using Newtonsoft.Json;
using System.Web;
using System.Security.Cryptography;
using System.Xml.Xsl;

namespace conectorfelv2
{
    class Class1
    {
        static void Main(string[] args)
        {
        
        }
    }
}

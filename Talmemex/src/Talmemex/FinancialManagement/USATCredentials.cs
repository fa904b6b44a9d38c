/*
 * Holds the serial, username and password that USATExtensions loads from and saves to USAT.config.
 */
using System.Xml.Serialization;

namespace Talmemex.FinancialManagement
{
    public class USATCredentials
    {
        public string Serial { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}

/*
 * Adds extension methods for USAT data. One parses newline-separated key=value text into a
 * dictionary, and two load and save USATCredentials as XML in USAT.config, a path relative to the
 * working directory. Failures are logged instead of thrown.
 */
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Talmemex.FinancialManagement
{
    public static class USATExtensions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public static Dictionary<string, string> USATAttributesToDictionary(this string attributes)
        {
            // Lines without exactly one '=' are dropped, so "a=1\nb=x=y\nc" gives only {a:1}; a
            // repeated key makes ToDictionary throw, and a trailing \r from CRLF input stays in
            // the value.
            return attributes.Split('\n')
                   .Select(x => x.Split('='))
                   .Where(x => x.Length == 2)
                   .ToDictionary(x => x.First(), x => x.Last());
        }

        public static USATCredentials LoadFromFile(this USATCredentials credentials)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(USATCredentials));
                using (XmlReader reader = XmlReader.Create("USAT.config"))
                {
                    credentials = (USATCredentials)serializer.Deserialize(reader);
                }
            }
            catch (FileNotFoundException ex)
            {
                logger.Warn(ex, "Unable to find/load USAT.config");
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred while attempting to Load USAT credentials file");
            }
            // On a missing or unreadable file the passed-in instance is returned unchanged, so
            // callers must use the return value rather than the argument.
            return credentials;
        }

        public static bool SaveToFile(this USATCredentials credentials)
        {
            bool result = false;
            try
            {
                var serializer = new XmlSerializer(typeof(USATCredentials));
                string path = "USAT.config";
                // The file is written without an XML declaration and overwritten each time; the
                // method returns true only if serialization completed.
                XmlWriterSettings settings = new XmlWriterSettings() { OmitXmlDeclaration = true, };
                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    serializer.Serialize(writer, credentials);
                }
                result = true;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred while attempting to save USAT credentials to file");
            }
            return result;
        }
    }
}

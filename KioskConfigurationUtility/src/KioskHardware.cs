/*
 * Holds the display and database fields for selectable service credentials and hardware entries,
 * and their ToString overrides supply the text that combo boxes show. KioskHardware also keeps a
 * device library type, which MainWindow turns into a DeviceLibrary instance when it builds the
 * hardware info tab.
 */
using System;
using SeltaDor;

namespace KioskConfigurationUtility
{
    internal class KioskCredential
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string ServiceName { get; set; }

        public int ServiceType { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Combo boxes display this text, and entries built without a display name show "None".
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName;
        }

        public string Endpoint { get; set; }

        public string Certificate { get; set; }

        public KioskCredential(string username, string password, string servicename, int servicetype, string endpoint, string cert, string displayname = "None")
        {
            this.Username = username;
            this.Password = password;
            this.ServiceName = servicename;
            this.ServiceType = servicetype;
            this.DisplayName = displayname;
            this.Endpoint = endpoint;
            this.Certificate = cert;
        }
    }

    public class KioskHardware
    {
        public string Name { get; set; }

        /// <summary>
        /// Prepended to the serial polled from the device when HardwareInfoControl prefills its
        /// text box; Suffix is appended in the same way.
        /// </summary>
        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public string Type { get; set; }
        
        public string ConnectionType { get; set; }
        
        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string DBSearchTerm { get; set; }

        public string DBExcludeTerm { get; set; }

        public string SecondaryTerm { get; set; }

        /// <summary>
        /// Stays null until MainWindow creates an instance of LibType, and HardwareInfoControl then
        /// reads it.
        /// </summary>
        public iVEHardwareComponent DeviceLibrary { get; set; }

        public Type LibType { get; set; }

        public KioskHardware(Type lib, string name, string type, string manufacturer, string conntype, string model, string searchterm = "", string secondary="", string exclude = "", string prefix = "", string suffix = "")
        {
            this.Name = name;
            this.DBSearchTerm = searchterm;
            this.DBExcludeTerm = exclude;
            this.SecondaryTerm = secondary;
            this.Manufacturer = manufacturer;
            this.Type = type;
            this.ConnectionType = conntype;
            this.Model = model;
            this.Prefix = prefix;
            this.Suffix = suffix;
            this.DBExcludeTerm = exclude;
            
            // Only a type that implements iVEHardwareComponent is kept. A null or unrelated type
            // leaves LibType null, and MainWindow then builds no info control for this entry.
            if (typeof(iVEHardwareComponent).IsAssignableFrom(lib))
            {
                this.LibType = lib;
            }
            else
            {
                this.LibType = null;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}

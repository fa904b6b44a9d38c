/*
 * Pairs a device identifier with a list of DEX file strings; each constructor starts the list
 * empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace VEDEXEngine
{
    public class vdiDEXCollection
    {
        public string DeviceID { get; set; }
        public List<string> DexFiles { get; set; }

        /// <summary>
        /// Stores the given ID as is, with no check for null.
        /// </summary>
        public vdiDEXCollection(string id)
        {
            DeviceID = id;
            DexFiles = new List<string>();
        }

        public vdiDEXCollection() {
            DeviceID = String.Empty;
            DexFiles = new List<string>();
        }
    }
}

namespace SeltaDor
{
    /// <summary>
    /// An object that can store and retrieve information about ports for VE-owned hardware and external hardware (i.e. board configurations)
    /// </summary>
    public interface iVEHardwareManager
    {
        /// <summary>
        /// The barcode scanner port
        /// </summary>
        /// <returns></returns>
        string getBarcodePort();
        /// <summary>
        /// DEX port
        /// </summary>
        /// <returns></returns>
        string getDEXPort();
        /// <summary>
        /// The sensor board port
        /// </summary>
        /// <returns></returns>
        string getSensorBoardPort();
        /// <summary>
        /// cashless serial
        /// </summary>
        /// <returns></returns>
        string getCashlessSerial();
        /// <summary>
        /// A generic hardware accessor
        /// </summary>
        /// <param name="hwtype"></param>
        /// <param name="Manufacturer"></param>
        /// <param name="connectionType"></param>
        /// <param name="serial"></param>
        /// <param name="model"></param>
        /// <param name="search"></param>
        /// <param name="subsearch"></param>
        /// <param name="exclusion"></param>
        /// <returns></returns>
        bool UpdateOrAddHardwareInfo(string hwtype, string Manufacturer, string connectionType, string serial, string model, string search = "", string subsearch = "", string exclusion = "");
    }
}

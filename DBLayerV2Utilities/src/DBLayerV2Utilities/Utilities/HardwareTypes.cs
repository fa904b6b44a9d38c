/*
 * String keys passed to GetHardwareInfo to select a device's stored hardware record, including its
 * port search string.
 */
namespace DBLayerV2Utilities.Utilities
{
    public class HardwareTypes
    {
        public const string MagStripeReader = "MagStripeReader";
        public const string BillValidator = "BillValidator";
        public const string DexPort = "DexPort";
        public const string BarcodeScanner = "BarcodeScanner";
        public const string TemperatureSensorBoard = "TemperatureSensorBoard";
    }
}

using System;
using System.Text.RegularExpressions;
using System.Threading;

using MTSCRANET;
using NLog;
using SeltaDor; 

namespace Talmemex.Devices.Readers.MagStripeReader
{
    /// <summary>
    /// Swipes are raised only when the masked track 2 matches the configured mask mode; MaskMode
    /// must be set before the first swipe, since regMask starts null.
    /// </summary>
    public class MagTekMagnePrintScanner : iMagstripeReader
    {
        public event EventHandler<MagStripeReaderEventArgs> MagstripeScanned;

        // Regex's for masking credit cards
        private Regex reg6 = new Regex(@"^;\d{6}\*");
        /// <summary>
        /// Each pattern requires a leading ';' then exactly 6 or 4 digits before the first '*', so
        /// ";123456*" matches reg6 only.
        /// </summary>
        private Regex reg4 = new Regex(@"^;\d{4}\*");

        
        // Regex's for passing back masked data to the payment object. Set via ReaderSettings.ReaderMaskMode
        private Regex regMask;
        private Regex otherMask;
        
        // Event Handler for reading device connection changes.
        public event EventHandler<EventArgs> MagstripeConnectionChanged;


        private MTSCRA reader; // MagTek MTSCRA reader class
        private static Logger logger = LogManager.GetCurrentClassLogger(); // NLog configured logging
        private string _deviceSerial; // Device serial string

        public MagTekMagnePrintScanner()
        {
        }

        /// <summary>
        /// Access to credit card reader serial number
        /// </summary>
        public string DeviceSerial
        {
            get { return _deviceSerial; }
            set { _deviceSerial = value; }
        }

        /// <summary>
        /// Device Type DefaultSetting
        /// </summary>
        public int ReaderType { get; set; }

        /// <summary>
        /// Hardware manager supplied when the device is configured
        /// </summary>
        public iVEHardwareManager Access { get; set; }

        /// <summary>
        /// Set the Reader Mask Mode
        /// </summary>
        public ReaderSettings.ReaderMaskMode MaskMode
        {
            set
            {
                // Any value other than the two known modes leaves both patterns unchanged.
                if (value == ReaderSettings.ReaderMaskMode.Mask_6_star_4)
                {
                    regMask = reg6;
                    // The opposite pattern is kept to tell a reader set to the other mode apart
                    // from an unreadable swipe.
                    otherMask = reg4;
                    
                }
                else if (value == ReaderSettings.ReaderMaskMode.Mask_4_star_4)
                {
                    regMask = reg4;
                    otherMask = reg6;
                }
            }
        }

        /// <summary>
        /// Initialize and Configure MagTek Magneprint Scanner
        /// </summary>
        public void ConfigureDevice(iVEHardwareManager access)
        {
            
            reader = new MTSCRA();
            reader.setConnectionType(MTConnectionType.USB);
            reader.OnDataReceived += new MTSCRA.DataReceivedHandler(Reader_OnDataReceived);
            reader.OnDeviceConnectionStateChanged += new MTSCRA.DeviceConnectionStateHandler(Reader_OnDeviceConnectionStateChanged);
            // Handlers are attached before openDevice so a connection event raised during opening
            // is not missed.
            reader.openDevice();
            ReaderType = 1;
            this.Access = access;
            logger.Info("Initializing Magtek Reader");
            // Read after opening; if the device is not yet available this yields an empty string,
            // corrected later by the Connected event.
            DeviceSerial = GetDeviceSerial();
            
        }

        private string GetDeviceSerial()
        {
            string sn = "K3MT";

            // An empty reader serial yields an empty string rather than the bare prefix, so
            // callers can test for no device.
            if (String.IsNullOrEmpty(reader.getDeviceSerial()))
            {
                return String.Empty;
            }
            else
            {
                return sn + reader.getDeviceSerial();
            }
            
        }

        /// <summary>
        /// Monitor Changes in Device Connection State and log accordingly
        /// </summary>
        private void Reader_OnDeviceConnectionStateChanged(object sender, MTConnectionState state)
        {
            logger.Info(String.Format("{0} Connection State: {1}", reader.getDeviceName(), state.ToString()));

            if (state == MTConnectionState.Disconnected) // handle disconnects
            {
                
                logger.Warn("Credit Card Reader Disconnected, Clearing Serial Number");
                // Cleared so PollDeviceForID reports no device while disconnected.
                DeviceSerial = String.Empty;

                // raise event handler
                if (MagstripeConnectionChanged != null)
                {
                    MagstripeConnectionChanged(this, EventArgs.Empty);
                }
            }
            

            if (state == MTConnectionState.Connected) // device is reconnected refresh serial number.
            {
                DeviceSerial = GetDeviceSerial();
                
                if (MagstripeConnectionChanged != null)
                {
                    MagstripeConnectionChanged(this, EventArgs.Empty);
                }
            }

        }




        /// <summary>
        /// Configures and opens the device immediately; the parameterless constructor leaves reader
        /// null until ConfigureDevice is called.
        /// </summary>
        public MagTekMagnePrintScanner(iVEHardwareManager access)
        {
            ConfigureDevice(access);
        }

        /// <summary>
        /// Called when the magstripe reader reads a card. Raises the scanned event when the mask matches.
        /// </summary>
        private void Reader_OnDataReceived(object sender, IMTCardData cardData)
        {

            // Raw track data
            string rawData = cardData.getTrack2().ToUpper();

            // Key serial number
            string ksn = cardData.getKSN().ToUpper();


            // Unencrypted length is the masked track length, and zero means the reader raised a
            // priming event rather than a swipe.
            int count = (cardData.getTrack2Masked() ?? String.Empty).Length;
            // Do not trigger handler on a reader prime
            if (count == 0 && cardData.getTrack2Masked() != null) // Do Nothing on reader open
            {
                return;
            }
            
            // Raw Data Timestamp
            long rawdatatimestampUTC = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;


            // Masked Data
            string masked = cardData.getTrack2Masked();

            if (masked == null) // Track2 format invalid or blank
            {
                logger.Info("Swipe error, card not read properly.");
                return;
            }
            
            // A swipe is raised only on the configured mask; a match on the other mask is logged
            // as misconfiguration and dropped.
            if (regMask.IsMatch(masked))
            {

                MagStripeReaderEventArgs args = new MagStripeReaderEventArgs(rawData, ksn, count, rawdatatimestampUTC, masked, CardType.UNKNOWN);

                
                OnMagstripeScanned(args);


            }
            else if (otherMask.IsMatch(masked))
            {
                logger.Warn("Magstripe reader masking misconfigured, must be set to 6*4");
        
            }
            else
            {
                logger.Warn("Invalid card swipe, unable to determine mask type");
                logger.Info(String.Format("Card mask returned: {0}", masked));
            }
            
            
        }

        /// <summary>
        /// Raise MagStripe Scanned Event Handler
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnMagstripeScanned(MagStripeReaderEventArgs e)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler<MagStripeReaderEventArgs> handler = MagstripeScanned;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        
        /// <summary>
        /// Raise Device Connection State Changed Event Handler
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDeviceConnectionStateChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = MagstripeConnectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
            
        }

        /// <summary>
        /// Returns the cached serial without querying the device; it is empty while disconnected.
        /// </summary>
        public string PollDeviceForID()
        {
             // for this reader, it's fire and forget.
            return DeviceSerial;
        }

        public void ReconnectReader()
        {
            // Opening only when disconnected avoids reopening a live device; a successful open
            // refreshes the serial through the Connected event.
            if (!reader.isDeviceConnected())
            {
                reader.openDevice();
            }
        }
    }
}

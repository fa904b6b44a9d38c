/*
 * Defines an area entity and a card token entity that can be linked to one fingerprint. Setting
 * the token's FingerPrint keeps FingerPrintID in step with the linked object.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DBDataLayerV2
{
    #region Model Stuffs
    public class Area
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Area()
        {

        }
    }

    #endregion

    public class tblCardTokens_CardTokens
    {
        public long RECORD_ID { get; set; }
        public string CardID { get; set; }
        public string Token { get; set; }
        public string MaskedData { get; set; }
        public long? FingerPrintID { get; set; }
        /// <summary>
        /// Private backing store for the FingerPrint property.
        /// </summary>
        private tblFingerPrints_FingerPrints _fingerprint { get; set; }
        public virtual tblFingerPrints_FingerPrints FingerPrint
        {
            get
            {
                return _fingerprint;
            }
            set
            {
                _fingerprint = value;
                // Null clears FingerPrintID; otherwise the fingerprint's own ID is copied, so a
                // fingerprint with ID 42 sets FingerPrintID to 42. Setting FingerPrintID directly
                // leaves the linked object unchanged.
                FingerPrintID = _fingerprint == null ? default(long?) : _fingerprint.FingerPrintID;
            }
        }
        public DateTime CreationDate { get; set; }
        public DateTime LastUsed { get; set; }
        public string ConsumerID { get; set; }

        public tblCardTokens_CardTokens()
        {
        }
    }
}

namespace Talmemex.Devices.Readers.MagStripeReader
{
    public class ReaderSettings
    {

        /// <summary>
        /// Only the nested mask mode enum is used; instances hold no settings.
        /// </summary>
        public ReaderSettings()
        {
        }

        /// <summary>
        /// Mode used to determine whether the masked account number shows its first 6 or first 4 digits
        /// </summary>
        public enum ReaderMaskMode
        {
            /// <summary>
            /// Default Mask Mode. Card scanning shows the first 6 digits of the account number before the wildcards
            /// </summary>
            Mask_6_star_4,
            /// <summary>
            /// Card scanning shows the first 4 digits of the account number before the wildcards
            /// </summary>
            Mask_4_star_4

        }


    }
}

/*
 * Defines the enumerations the kiosk UI uses for screens, confirmation prompts, fingerprint steps,
 * keyboard and keypad input, payment and fee modes and sounds. It also adds one extension method
 * that combines a KioskFeeMode with a configured fee amount and a card type from the mag-stripe
 * reader to decide whether the kiosk fee is charged.
 */
namespace KioskUI
{
    public enum CardSwipeDetectionType
    {
        CREDIT,
        MORE,
        CASH,
    }

    public enum ConfirmationMode
    {
        ADD_PAYMENT_METHOD,
        REMOVE_PAYMENT_METHOD,
        REMOVE_FINGERPRINT,
        PURCHASE,
    }

    public enum DisplayMode
    {
        /// <summary>
        /// STARTUP and IDLE share HOME's value, so a switch cannot give them separate case labels.
        /// ToString on that value may return any of the three names.
        /// </summary>
        HOME,
        CHECKOUT,
        SEARCH,
        RECEIPT,
        EMAIL_RECEIPT,
        PURCHASE,
        LOYALTY_REFILL,
        LOYALTY_REFILL_CC,
        LOYALTY_REQUEST,
        SETUP,
        LOYALTY_SIGNUP,
        FREE,
        // The home screen is the kiosk's startup and idle screen.
        STARTUP = HOME,
        IDLE = HOME,
    }

    public enum FingerprintMode
    {
        NORMAL,
        PAYMENTS,
        REPLENISHMENT
    }

    public enum FingerPrintAction
    {
        /// <summary>
        /// The numbers are explicit, so each name keeps its value even if entries are reordered.
        /// </summary>
        ERROR = 0,
        TIMEOUT = 1,
        NONE = 2,
        NEXT = 3,
        YES = 4,
        NO = 5,
        CANCEL = 6,
        GOBACK = 7,
        SCAN = 8,
        TOKEN_PAYMENT = 9,
        REGISTER_FINGERPRINT = 10,
        REGISTER_CARD = 11,
        UNREGISTER_FINGERPRINT = 12,
        UNREGISTER_CARD = 13
    }

    public enum KeyboardReturnType
    {
        RECEIPT_EMAIL,
        ALERT_EMAIL,
        KIOSK_NAME,
        KIOSK_LOCATION,
        LOYALTY_CARD_FIRSTNAME,
        LOYALTY_CARD_LASTNAME,
        LOYALTY_CARD_NAME,
        LOYALTY_CARD_WEBSITE,
        LOYALTY_EMAIL,
        LOYALTY_PASSWORD_1ST,
        LOYALTY_PASSWORD_2ND,
    }

    public enum KeypadMode
    {
        LOYALTY_CARD,
        SECURITY_CODE,
        CELL_NUMBER,
        MONEY,
    }

    public enum KioskFeeMode
    {
        CREDIT,
        LOYALTY,
        BOTH
    }

    public static class KioskFeeModeExtensions
    {
        /// <summary>
        /// Whether the kiosk fee is charged on a payment by this card type. With no fee configured
        /// it counts as applied, so the fee-inclusive total (then equal to the plain one) is used.
        /// </summary>
        public static bool AppliesTo(this KioskFeeMode mode, int kioskFee, Talmemex.Devices.Readers.MagStripeReader.CardType cardType)
        {
            if (kioskFee <= 0)
            {
                return true;
            }
            // The mode is only consulted when a positive fee exists.
            switch (mode)
            {
                // For example, with a fee of 50, mode CREDIT and a Loyalty card, this returns
                // false, so no fee is charged.
                case KioskFeeMode.CREDIT:
                    return cardType == Talmemex.Devices.Readers.MagStripeReader.CardType.CREDIT_DEBIT;
                case KioskFeeMode.LOYALTY:
                    return cardType == Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty;
                // BOTH, and any undefined cast value, charges the fee whatever the card type.
                default:
                    return true;
            }
        }
    }

    public enum OptionDataType
    {
        TRUE_FALSE,
        LIST
    }

    public enum PaymentMode
    {
        CARDS_ONLY,
        CARD_AND_CASH,

    }

    public enum Sound
    {
        BARCODE,
        ERROR,
        THANK_YOU,
        TRANSACTION_CANCELED,
    }
}

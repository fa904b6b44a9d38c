namespace KioskUI
{
    /// <summary>
    /// Row IDs in tblOptions of the kiosk settings that LoadDefaults creates and UpdateOptions
    /// writes, in the order LoadDefaults lists them. The values are fixed, so stored rows keep their
    /// meaning; they stay below the IDs of DBLayerV2Utilities.OptionTableIDs, which start at 100.
    /// </summary>
    public enum Options
    {
        GLOBAL_TIMEOUT = 1,
        RECEIPT_TIMEOUT = 2,
        RECEIPT_EMAIL = 3,
        ALERT_EMAIL = 4,
        ALERT_INTERVAL = 5,
        KIOSK_NAME = 6,
        KIOSK_LOCATION = 7,
        POG_UPDATE_INTERVAL = 8,
        AUTO_POG_ENABLE = 9,
        KIOSK_FEE = 10,
        CREDIT_CONFIRM = 11,
        CART_QUANTITIES = 12,
        PRINTER_ENABLE = 13,
        KIOSK_FEE_MODE = 14,
        LOYALTY_CARD_NAME = 15,
        REMOTE_DEX_TIMES = 16,
        REFILL_CONFIRM = 17,
        LOYALTY_CARD_WEBSITE = 18,
        LAST_EMAIL_ALERT = 19,
        OFFLINE_TRANSACTIONS_ENABLE = 20,
        MAX_OFFLINE_PURCHASE = 21,
        FINGERPRINT_SCANNER_ENABLE = 22,
    }
}

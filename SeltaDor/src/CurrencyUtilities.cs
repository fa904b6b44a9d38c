using System;
using System.Linq;

namespace SeltaDor
{
    /// <summary>
    /// Utilities to handle currency calculations
    /// </summary>
    public static class CurrencyUtilities
    {
        /*
         * Current assumptions:
         * Currency symbol assumes dollars/cents in US for now
         */
        private const string currencySymbol = "$";
        private const int decimalPlaces = 2;

        /// <summary>
        /// Conver a currency amount to cents
        /// </summary>
        /// <param name="dollars"></param>
        /// <returns></returns>
        public static int DollarsToCents(this double dollars)
        {
            // The cent count is rounded, not truncated, so a double such as 0.29 (stored as
            // 0.28999...) still gives 29; midpoints round away from zero, so 1.125 gives 113 and
            // -1.125 gives -113.
            return (int)Math.Round((100.0 * dollars), MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Convert from cents to dollars/currency
        /// </summary>
        /// <param name="cents"></param>
        /// <returns></returns>
        public static double CentsToDollars(int cents)
        {
            // Dividing by 100.0 forces floating-point division; 150 cents gives 1.5, not the 1
            // that integer division would give.
            return (cents / 100.0);
        }
        /// <summary>
        /// Format a currency amount into a human-readable, localized form
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static string FormatAmount(decimal amount)
        {
            // The {0:C} format uses the current culture, so the symbol and separators follow the
            // thread culture and not currencySymbol.
            return string.Format("{0:C}",amount);
        }
        /// <summary>
        /// Format a currency amount into a human-readable, localized form
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static string FormatAmount(int amount)
        {
            // The int is formatted as a whole currency amount, not as cents; 150 prints as 150
            // units, not 1.50.
            return string.Format("{0:C}", amount);
        }
        /// <summary>
        /// Format a currency amount into a human-readable, localized form
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static string FormatAmount(double amount)
        {
            return string.Format("{0:C}", amount);
        }
        /// <summary>
        /// Round a double to 2 decimal places.
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static double Round(this double amount)
        {
            // Midpoints round away from zero rather than to even, matching DollarsToCents.
            return Math.Round(amount,2, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Round a decimal to 2 decimal places.
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static decimal Round(this decimal amount)
        {
            return Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        }
    }
}

/*
 * Holds the parts of a hardware search string: the caption to match, an optional text that
 * DeviceID must contain, and an optional text that rules a DeviceID out. parseSearchTerms fills
 * them from newline-separated text.
 */
using System;

namespace DBLayerV2Utilities.Utilities
{
    class HardwareSearchTerms
    {
        public string MainSearch { get; set; }
        public string SecondarySearch { get; set; }
        public string Exclusion { get; set; }
        public HardwareSearchTerms()
        {
            // All three terms start empty, so getDevicePort's length checks skip the optional
            // filters when the input has fewer lines.
            Exclusion = SecondarySearch = MainSearch = string.Empty;
        }
        public void parseSearchTerms(string input)
        {
            // Worked example: "A\nB\nC" gives MainSearch "A", SecondarySearch "B" and Exclusion
            // "C", and lines past the third are ignored. A null input throws here.
            string[] terms = input.Split('\n');
            if (terms.Length == 0)
            {
                return;
            }
            MainSearch = terms[0];
            if (terms.Length > 1)
            {
                SecondarySearch = terms[1];
            }
            if (terms.Length > 2)
            {
                Exclusion = terms[2];
            }
        }
    }
}

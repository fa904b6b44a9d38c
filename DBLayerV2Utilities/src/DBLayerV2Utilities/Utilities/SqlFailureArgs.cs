/*
 * Payload for the wrapper's SQLConnectionFailure event, carrying a text description of the
 * failure.
 */
namespace DBLayerV2Utilities.Utilities
{
    public class SQLFailureArgs
    {
        public string FailureDescription { get; set; }

        public SQLFailureArgs(string desc)
        {
            FailureDescription = desc;
        }
    }
}

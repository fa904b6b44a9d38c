namespace SeltaDor
{
    /// <summary>
    /// Container class for credentials to authenticate with a web backend
    /// </summary>
    public class VEServiceCredentials
    {
        /// <summary>
        /// Username for authentication
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Password for authentication
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Certificate for ssl authentication; used in conjunction with username and password.
        /// </summary>
        public string Certificate { get; set; }
        /// <summary>
        /// Backend Endpoint to access
        /// </summary>
        public string Endpoint { get; set; }
        /// <summary>
        /// Create a new set of credentials
        /// </summary>
        /// <param name="name"></param>
        /// <param name="pass"></param>
        /// <param name="cert"></param>
        /// <param name="endpoint"></param>
        public VEServiceCredentials(string name, string pass, string cert, string endpoint)
        {
            // The values are stored as given, without checking; any of them may be null.
            Username = name;
            Password = pass;
            Certificate = cert;
            Endpoint = endpoint;
        }
        /// <summary>
        /// Empty constructor for serialization
        /// </summary>
        public VEServiceCredentials()
        {

        }
    }
}

namespace SeltaDor
{
    /// <summary>
    /// A class that can get/set credentials for backend connections
    /// </summary>
    public interface iVEServiceManager
    {
        /// <summary>
        /// Gets financial service credentials
        /// </summary>
        VEServiceCredentials getFinancialService();
        /// <summary>
        /// Stores or updates financial service credentials
        /// </summary>
        bool InsertOrUpdateServiceCredential(string service, string username, string password, string endpoint, string cert);
    }
}
